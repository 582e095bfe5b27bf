#!/usr/bin/env bash
# Builds and starts the test app: http://127.0.0.1:${PORT:-8080}/Default.aspx. Ctrl-C stops it.
set -e
. "$(dirname "$0")/tools/common.sh"
PORT="${PORT:-8080}"
install_missing
build
trap stop_host EXIT INT TERM
serve "$SITE" "$PORT" "$ROOT/.run"
echo "Serving http://127.0.0.1:$PORT/Default.aspx (Ctrl-C stops it)"
wait
