#!/usr/bin/env bash
# Builds the site into web/bin and serves web/ on http://127.0.0.1:$PORT (default 8080) through nginx and
# fastcgi-mono-server4, installing Debian's mono-devel, nginx-light and mono-fastcgi-server4 where missing.
# "./start.sh stop" stops the site of $PORT.
set -e
cd "$(dirname "$0")"
PORT=${PORT:-8080}
FCGI_PORT=${FCGI_PORT:-$((PORT + 1))}
RUN="$PWD/.run/$PORT"
if [ "$1" = stop ]; then
    for pid in "$RUN"/*.pid; do [ -f "$pid" ] && kill "$(cat "$pid")" 2>/dev/null || true; done
    exit 0
fi
bash .ci/install
dotnet build src/Welririx.ReportViewer.csproj -o web/bin -nologo -v q
mkdir -p "$RUN/tmp"
cat > "$RUN/nginx.conf" <<CONF
daemon off;
pid $RUN/nginx.pid;
error_log $RUN/nginx-error.log;
events {}
http {
    access_log off;
    client_body_temp_path $RUN/tmp;
    fastcgi_temp_path $RUN/tmp;
    proxy_temp_path $RUN/tmp;
    uwsgi_temp_path $RUN/tmp;
    scgi_temp_path $RUN/tmp;
    server {
        listen 127.0.0.1:$PORT;
        root $PWD/web;
        index Default.aspx;
        location / {
            fastcgi_pass 127.0.0.1:$FCGI_PORT;
            include /etc/nginx/fastcgi_params;
            fastcgi_param PATH_INFO "";
            fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
        }
    }
}
CONF
cd web
MONO_IOMAP=all fastcgi-mono-server4 /applications=/:"$PWD" /socket=tcp:127.0.0.1:$FCGI_PORT > "$RUN/fastcgi.log" 2>&1 &
echo $! > "$RUN/fastcgi.pid"
nginx -c "$RUN/nginx.conf" &
echo "Report viewer: http://127.0.0.1:$PORT/Default.aspx (stop: PORT=$PORT ./start.sh stop)"
wait
