#!/usr/bin/env bash
# Stops what scripts/start.sh started: nginx, fastcgi-mono-server4, mosquitto and MariaDB.
cd "$(dirname "$0")/.."
root=$PWD
[ -s .run/nginx.pid ] && kill "$(cat .run/nginx.pid)" 2>/dev/null
pkill -f "fastcgi-mono-server4.*$root/src/MelbeVel"
pkill -x mosquitto
mysqladmin -uroot shutdown 2>/dev/null
exit 0
