/* Stand-in for the user32/kernel32 hot key calls of HotKeyManager, which Mono on Linux lacks. */
static unsigned int next_atom = 0xC000;

unsigned int RegisterHotKey(void *hwnd, unsigned int id, unsigned int mods, unsigned int vk) { return 1; }
unsigned int UnregisterHotKey(void *hwnd, unsigned int id) { return 1; }
unsigned int GlobalAddAtom(const char *name) { return next_atom++; }
unsigned int GlobalDeleteAtom(unsigned int atom) { return 0; }
