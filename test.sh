#!/usr/bin/env bash
# Installs (Debian packages) and starts on 127.0.0.1 what the tests need, then builds the library
# and runs every test:
#   ./test.sh           MariaDB, Redis, moto's SQS server and the BO stand-in, then all tests
#   ./test.sh example   MariaDB only, then the example in examples/
set -euo pipefail
cd "$(dirname "$0")"

DB_NAME=dordatec
DB_USER=dordatec
DB_PASSWORD=dordatec
MOTO_PORT=5480
BO_PORT=5481

install_missing() {
  # Pairs of (command, Debian package); one apt-get update, then one install of what is missing.
  local missing=()
  while [ $# -gt 0 ]; do
    command -v "$1" >/dev/null 2>&1 || missing+=("$2")
    shift 2
  done
  if [ ${#missing[@]} -gt 0 ]; then
    apt-get update
    DEBIAN_FRONTEND=noninteractive apt-get install -y "${missing[@]}"
  fi
}

wait_for() {
  for _ in $(seq 1 60); do
    if eval "$2" >/dev/null 2>&1; then return 0; fi
    sleep 1
  done
  echo "$1 did not start" >&2
  return 1
}

port_open() { (exec 3<>"/dev/tcp/127.0.0.1/$1") 2>/dev/null; }

start_mariadb() {
  if ! mariadb-admin ping >/dev/null 2>&1; then
    service mariadb start || (mysqld_safe --bind-address=127.0.0.1 >/dev/null 2>&1 &)
  fi
  wait_for MariaDB "mariadb-admin ping"
  mariadb -uroot <<SQL
CREATE DATABASE IF NOT EXISTS \`$DB_NAME\`;
CREATE USER IF NOT EXISTS '$DB_USER'@'127.0.0.1' IDENTIFIED BY '$DB_PASSWORD';
CREATE USER IF NOT EXISTS '$DB_USER'@'localhost' IDENTIFIED BY '$DB_PASSWORD';
GRANT ALL ON \`$DB_NAME\`.* TO '$DB_USER'@'127.0.0.1';
GRANT ALL ON \`$DB_NAME\`.* TO '$DB_USER'@'localhost';
SQL
  mariadb -uroot "$DB_NAME" < src/Data/schema.sql
}

start_redis() {
  redis-cli -h 127.0.0.1 ping >/dev/null 2>&1 || redis-server --bind 127.0.0.1 --port 6379 --save "" --dir /tmp --daemonize yes
  wait_for Redis "redis-cli -h 127.0.0.1 ping"
}

start_moto() {
  port_open "$MOTO_PORT" || (nohup python3 -m moto.server -H 127.0.0.1 -p "$MOTO_PORT" >/tmp/dordatec-moto.log 2>&1 &)
  wait_for "moto's SQS server" "port_open $MOTO_PORT"
}

start_bo_stand_in() {
  if ! port_open "$BO_PORT"; then
    dotnet build stubs/BoServer -c Release -o /tmp/dordatec-boserver
    (nohup dotnet /tmp/dordatec-boserver/BoServer.dll --urls "http://127.0.0.1:$BO_PORT" >/tmp/dordatec-boserver.log 2>&1 &)
  fi
  wait_for "BO stand-in" "port_open $BO_PORT"
}

if [ "${1:-}" = "example" ]; then
  install_missing mysqld_safe mariadb-server
  start_mariadb
  cd examples/AuditExample
  ASPNETCORE_ENVIRONMENT="${ASPNETCORE_ENVIRONMENT:-Development}" exec dotnet run
fi

install_missing mysqld_safe mariadb-server redis-server redis-server
start_mariadb
start_redis
start_moto
start_bo_stand_in
dotnet test tests/DordaTec.Common.Tests
