#!/usr/bin/env bash
# Serves the site with fastcgi-mono-server4 behind nginx, both on 127.0.0.1 and in the foreground;
# stopping this script stops both. Build first: dotnet build src
# Usage: ./run.sh [port]   (port 8080 unless given or set in PORT; FCGI_PORT defaults to port + 1;
#        SITE_DIR is the site folder, src/ unless set)
set -eu
here=$(cd "$(dirname "$0")" && pwd)
port=${1:-${PORT:-8080}}
fcgi_port=${FCGI_PORT:-$((port + 1))}
site=$(cd "${SITE_DIR:-$here/src}" && pwd)
work=$(mktemp -d)
sed -e "s#@PORT@#$port#; s#@FCGI_PORT@#$fcgi_port#; s#@SITE@#$site#" "$here/nginx.conf" > "$work/nginx.conf"
fastcgi-mono-server4 /applications=/:"$site" /socket=tcp:127.0.0.1:"$fcgi_port" &
mono_pid=$!
nginx -p "$work" -c "$work/nginx.conf" &
nginx_pid=$!
trap 'kill $mono_pid $nginx_pid 2>/dev/null || true; wait || true; rm -rf "$work"' EXIT
trap 'exit 0' INT TERM
echo "Serving $site at http://127.0.0.1:$port/"
wait -n
