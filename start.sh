#!/usr/bin/env bash
# The start: builds the solution, then starts the statistics service stand-in (127.0.0.1:50003),
# fastcgi-mono-server4 on the web root and nginx on 127.0.0.1:$PORT (default 8080).
# Ctrl-C (or ending this script) stops all three.
#   PORT=8080 FCGI_PORT=9000 WEBROOT=<web root> SERVICE_SETTINGS=<service's settings file> NOBUILD=1 bash start.sh
set -euo pipefail
cd "$(dirname "$0")"
ROOT=$(cd "${WEBROOT:-SSWeb/src/SSWeb}" && pwd)
PORT=${PORT:-8080}
FCGI_PORT=${FCGI_PORT:-9000}
[ -n "${NOBUILD:-}" ] || dotnet build SmarterStats.slnx -v q -nologo
export MONO_IOMAP=all
RUN=$(mktemp -d)
chmod 755 "$RUN"   # nginx workers (nobody when started as root) keep large request bodies here
trap 'kill $(jobs -p) 2>/dev/null; wait 2>/dev/null; rm -rf "$RUN"' EXIT INT TERM

mono stubs/StatsService/bin/Debug/net48/StatsService.exe 50003 "$ROOT/App_Data/Config/AppConfig.xml" "${SERVICE_SETTINGS:-}" > "$RUN/service.log" 2>&1 &
fastcgi-mono-server4 /applications=/:"$ROOT" /socket=tcp:127.0.0.1:"$FCGI_PORT" > "$RUN/fastcgi.log" 2>&1 &
cat > "$RUN/nginx.conf" <<CONF
worker_processes 1;
pid $RUN/nginx.pid;
error_log $RUN/nginx.error.log;
events { worker_connections 64; }
http {
  access_log off;
  client_body_temp_path $RUN/body; fastcgi_temp_path $RUN/fastcgi; proxy_temp_path $RUN/proxy;
  uwsgi_temp_path $RUN/uwsgi; scgi_temp_path $RUN/scgi;
  client_max_body_size 50m;
  server {
    listen 127.0.0.1:$PORT;
    root $ROOT;
    location / {
      include /etc/nginx/fastcgi_params;
      fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
      fastcgi_param PATH_INFO "";
      fastcgi_read_timeout 300;
      fastcgi_pass 127.0.0.1:$FCGI_PORT;
    }
  }
}
CONF
nginx -c "$RUN/nginx.conf" -g 'daemon off;' &
echo "Started: http://127.0.0.1:$PORT/ (service, FastCGI and nginx logs in $RUN)"
wait
