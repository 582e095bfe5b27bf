#!/usr/bin/env bash
# Installs what is missing, builds, hosts a copy of the test app (with the fixture pages of
# tests/fixtures/ beside it) on a free loopback port, runs every test under tests/ and stops the host.
set -e
. "$(dirname "$0")/tools/common.sh"
NEED_CHROMIUM=1 install_missing
build
RUN="$(mktemp -d)"
mkdir -p "$RUN/site"
cp -r "$SITE/Default.aspx" "$SITE/Web.config" "$SITE/bin" "$SITE/Scripts" "$SITE/Images" "$RUN/site/"
mkdir -p "$RUN/site/Uploads"
cp -r "$ROOT/tests/fixtures" "$RUN/site/fixtures"
PORT="$(free_port)"
trap 'stop_host; rm -rf "$RUN"' EXIT
serve "$RUN/site" "$PORT" "$RUN/host"
set +e
SITE_URL="http://127.0.0.1:$PORT" SITE_DIR="$RUN/site" node --test --test-concurrency=1 "$ROOT/tests/"
