#!/usr/bin/env bash
# Builds the site and starts it on http://127.0.0.1:8080 with its services: MariaDB on 127.0.0.1:3306
# (database, user and schema made when missing), mosquitto on 127.0.0.1:1883, and ASP.NET on Mono
# through fastcgi-mono-server4 (127.0.0.1:9000) behind nginx. Installs the Debian packages that are
# missing; a service that already runs is left as it is. scripts/stop.sh stops them.
set -euo pipefail
cd "$(dirname "$0")/.."
root=$PWD
run=$root/.run
mkdir -p "$run"

missing=()
for package in mono-devel mono-fastcgi-server4 nginx-light mariadb-server mosquitto mosquitto-clients curl; do
    dpkg -s "$package" >/dev/null 2>&1 || missing+=("$package")
done
if [ ${#missing[@]} -gt 0 ]; then
    apt-get update
    DEBIAN_FRONTEND=noninteractive apt-get install -y "${missing[@]}"
fi

dotnet build src/MelbeVel/MelbeVel.csproj -nologo -v q

# MariaDB
if ! mysqladmin ping >/dev/null 2>&1; then
    mkdir -p /run/mysqld && chown mysql:mysql /run/mysqld
    mysqld_safe --bind-address=127.0.0.1 --port=3306 >"$run/mariadb.log" 2>&1 &
    for _ in $(seq 60); do mysqladmin ping >/dev/null 2>&1 && break; sleep 1; done
fi
mysql -uroot <<'SQL'
CREATE DATABASE IF NOT EXISTS melbevel CHARACTER SET utf8mb4;
CREATE USER IF NOT EXISTS 'melbevel'@'127.0.0.1' IDENTIFIED BY 'melbevel';
CREATE USER IF NOT EXISTS 'melbevel'@'localhost' IDENTIFIED BY 'melbevel';
GRANT ALL ON melbevel.* TO 'melbevel'@'127.0.0.1';
GRANT ALL ON melbevel.* TO 'melbevel'@'localhost';
SQL
mysql -uroot melbevel <src/DataServer/schema.sql

# mosquitto
if ! pgrep -x mosquitto >/dev/null; then
    printf 'listener 1883 127.0.0.1\nallow_anonymous true\n' >"$run/mosquitto.conf"
    mosquitto -c "$run/mosquitto.conf" -d
fi

# ASP.NET on Mono
if ! pgrep -f "fastcgi-mono-server4.*$root/src/MelbeVel" >/dev/null; then
    nohup fastcgi-mono-server4 /applications=/:"$root/src/MelbeVel" /socket=tcp:127.0.0.1:9000 \
        /logfile="$run/fastcgi.log" >"$run/fastcgi.out" 2>&1 &
fi

# nginx
if ! [ -s "$run/nginx.pid" ] || ! kill -0 "$(cat "$run/nginx.pid")" 2>/dev/null; then
    cat >"$run/nginx.conf" <<NGINX
pid $run/nginx.pid;
error_log $run/nginx-error.log;
events {}
http {
    access_log off;
    client_body_temp_path $run/body;
    fastcgi_temp_path $run/fastcgi;
    proxy_temp_path $run/proxy;
    scgi_temp_path $run/scgi;
    uwsgi_temp_path $run/uwsgi;
    # A request without a body is passed on with Content-Length 0, as IIS does, so that Web API
    # binds a missing [FromBody] parameter to null.
    map \$content_length \$body_length { "" 0; default \$content_length; }
    server {
        listen 127.0.0.1:8080;
        root $root/src/MelbeVel;
        location / {
            include /etc/nginx/fastcgi_params;
            fastcgi_param CONTENT_LENGTH \$body_length;
            fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
            fastcgi_param PATH_INFO "";
            fastcgi_pass 127.0.0.1:9000;
        }
    }
}
NGINX
    nginx -c "$run/nginx.conf"
fi

# The first request starts the application and compiles its views.
for _ in $(seq 120); do
    if [ "$(curl -s -o /dev/null -w '%{http_code}' http://127.0.0.1:8080/api/values)" = 200 ]; then
        echo "site: http://127.0.0.1:8080/"
        exit 0
    fi
    sleep 1
done
echo "the site did not answer; see $run/fastcgi.log and $run/fastcgi.out" >&2
exit 1
