#!/usr/bin/env bash
# Installs what is missing and starts the local services on 127.0.0.1: MariaDB (3306, database and
# user "documentbuilder"), Azurite's blob service (10000) and stubs/RemoteServices (5080).
# Each one already listening is left as it is. Their data and logs go to .run/.
set -euo pipefail
root=$(cd "$(dirname "$0")/.." && pwd)
run="$root/.run"
mkdir -p "$run"

listening() { (exec 3<>"/dev/tcp/127.0.0.1/$1") 2>/dev/null; }
wait_for() { for _ in $(seq 1 120); do listening "$1" && return 0; sleep 1; done; echo "port $1 did not open" >&2; return 1; }

if ! command -v mariadbd >/dev/null 2>&1; then
  apt-get update -qq
  DEBIAN_FRONTEND=noninteractive apt-get install -y -qq mariadb-server >/dev/null
fi
if ! listening 3306; then
  if [ ! -d "$run/mariadb/mysql" ]; then
    mariadb-install-db --user=root --datadir="$run/mariadb" --auth-root-authentication-method=socket >/dev/null
  fi
  mariadbd --user=root --datadir="$run/mariadb" --socket="$run/mariadb.sock" --bind-address=127.0.0.1 --port=3306 \
    --pid-file="$run/mariadb.pid" >"$run/mariadb.log" 2>&1 &
  wait_for 3306
  mariadb --socket="$run/mariadb.sock" -u root <<'SQL'
DROP USER IF EXISTS ''@'localhost';
CREATE DATABASE IF NOT EXISTS documentbuilder;
CREATE USER IF NOT EXISTS 'documentbuilder'@'%' IDENTIFIED BY 'documentbuilder';
GRANT ALL PRIVILEGES ON *.* TO 'documentbuilder'@'%';
FLUSH PRIVILEGES;
SQL
fi

if ! listening 10000; then
  [ -x "$root/.tools/node_modules/.bin/azurite-blob" ] || npm install --prefix "$root/.tools" --no-save --silent azurite@3 >/dev/null
  "$root/.tools/node_modules/.bin/azurite-blob" --blobHost 127.0.0.1 --blobPort 10000 --location "$run/azurite" \
    --skipApiVersionCheck --silent >"$run/azurite.log" 2>&1 &
  wait_for 10000
fi

if ! listening 5080; then
  dotnet build -v q "$root/stubs/RemoteServices/RemoteServices.csproj" >"$run/remoteservices-build.log"
  dotnet run --no-build --project "$root/stubs/RemoteServices" -- --urls http://127.0.0.1:5080 \
    --SamplesFolder "$root/examples/DocumentBuilder.Example/seed/Samples" --FilesFolder "$run/files" >"$run/remoteservices.log" 2>&1 &
  wait_for 5080
fi
