#!/bin/bash
# Starts SayIt: fastcgi-mono-server4 runs the site, nginx serves it on 127.0.0.1:$PORT (default 8080).
set -e
cd "$(dirname "$0")"
ROOT=$(pwd)
PORT=${PORT:-8080}
FASTCGI_PORT=${FASTCGI_PORT:-$((PORT + 1000))}

missing=""
for package in mono-complete mono-fastcgi-server4 nginx-light sqlite3; do
    dpkg -s $package >/dev/null 2>&1 || missing="$missing $package"
done
if [ -n "$missing" ]; then
    apt-get update -q
    DEBIAN_FRONTEND=noninteractive apt-get install -y -q $missing
fi

(cd src && npm install --no-audit --no-fund)
dotnet build src/SayIt.csproj
[ -f src/App_Data/SayIt.db ] || sqlite3 src/App_Data/SayIt.db < src/App_Data/SayIt.sql
mkdir -p src/Profile_Pictures src/Private_Files src/Public_Files

RUN=$(mktemp -d)
cat > $RUN/nginx.conf <<EOF
user root;
pid $RUN/nginx.pid;
error_log $RUN/error.log;
events {}
http {
    client_body_temp_path $RUN/body;
    fastcgi_temp_path $RUN/fastcgi;
    server {
        listen 127.0.0.1:$PORT;
        root $ROOT/src;
        client_max_body_size 50m;
        location / {
            include /etc/nginx/fastcgi_params;
            fastcgi_param PATH_INFO "";
            fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
            fastcgi_buffering off;
            fastcgi_read_timeout 300s;
            fastcgi_pass 127.0.0.1:$FASTCGI_PORT;
        }
    }
}
EOF

fastcgi-mono-server4 /applications=/:$ROOT/src/ /socket=tcp:127.0.0.1:$FASTCGI_PORT &
FASTCGI=$!
nginx -c $RUN/nginx.conf -g 'daemon off;' &
NGINX=$!
trap 'kill $FASTCGI $NGINX 2>/dev/null; rm -rf $RUN' EXIT
trap 'exit 0' INT TERM
wait
