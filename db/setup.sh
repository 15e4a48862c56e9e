#!/bin/sh
# Installs MariaDB from Debian's packages when it is missing, starts it, and creates the database,
# its user and the tables named in settings.ini (or the settings file given as the first argument).
# Safe to run again.
set -e
cd "$(dirname "$0")/.."
SETTINGS="${1:-settings.ini}"
setting() { sed -n "s/^$1 *= *//p" "$SETTINGS" | tr -d '\r'; }
NAME=$(setting db.name); USER=$(setting db.username); PASSWORD=$(setting db.password)

if ! command -v mariadbd >/dev/null 2>&1; then
    apt-get update -qq
    DEBIAN_FRONTEND=noninteractive apt-get install -y -qq mariadb-server >/dev/null
fi
if ! mariadb-admin ping >/dev/null 2>&1; then
    service mariadb start >/dev/null || (mkdir -p /run/mysqld && chown mysql:mysql /run/mysqld && mariadbd-safe >/dev/null 2>&1 &)
    for i in $(seq 1 60); do mariadb-admin ping >/dev/null 2>&1 && break; sleep 1; done
fi

mariadb <<SQL
CREATE DATABASE IF NOT EXISTS \`$NAME\`;
CREATE USER IF NOT EXISTS '$USER'@'localhost' IDENTIFIED BY '$PASSWORD';
CREATE USER IF NOT EXISTS '$USER'@'127.0.0.1' IDENTIFIED BY '$PASSWORD';
GRANT ALL ON \`$NAME\`.* TO '$USER'@'localhost';
GRANT ALL ON \`$NAME\`.* TO '$USER'@'127.0.0.1';
SQL
mariadb "$NAME" < db/schema.sql
