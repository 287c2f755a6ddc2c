#!/bin/bash
# Starts (or restarts) the local XMPP server and the upload stand-in, and registers the users.
# Usage: server/start.sh [stop]
cd "$(dirname "$0")/.."
export MINICLIENT_SERVER_DIR=${MINICLIENT_SERVER_DIR:-/tmp/miniclient-server}
CFG=$PWD/server/prosody.cfg.lua
mkdir -p "$MINICLIENT_SERVER_DIR" && chown prosody: "$MINICLIENT_SERVER_DIR"
pkill -f "prosody --config" && sleep 1
[ "$1" = stop ] && exit 0
for u in alice bob admin; do prosodyctl --config "$CFG" register $u company.local secret >/dev/null 2>&1 || exit 1; done
nohup runuser -u prosody -- prosody --config "$CFG" >/dev/null 2>&1 &
pgrep -f stubs/upload/upload.py >/dev/null || (nohup python3 stubs/upload/upload.py 8085 "$MINICLIENT_SERVER_DIR/upload" >/dev/null 2>&1 &)
for i in $(seq 50); do (exec 3<>/dev/tcp/127.0.0.1/5222) 2>/dev/null && exit 0; sleep 0.2; done
echo "prosody did not start" >&2; exit 1
