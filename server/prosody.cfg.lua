-- The local XMPP server of MiniClient: Debian's prosody, plaintext login on this machine only.
local dir = os.getenv("MINICLIENT_SERVER_DIR") or "/tmp/miniclient-server"
data_path = dir
pidfile = dir .. "/prosody.pid"
log = { info = dir .. "/prosody.log" }
certificates = dir
interfaces = { "127.0.0.1" }
admins = { "admin@company.local" }
modules_enabled = { "roster", "saslauth", "disco", "ping", "version" }
authentication = "internal_plain"
c2s_require_encryption = false
allow_unencrypted_plain_auth = true
s2s_ports = {}

VirtualHost "company.local"

Component "conference.company.local" "muc"
    muc_room_locking = false
