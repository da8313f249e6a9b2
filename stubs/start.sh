#!/usr/bin/env bash
# Installs (from Debian) and starts what the program needs on this machine: PostgreSQL and the
# stand-ins under stubs/. Safe to run more than once.
set -euo pipefail
cd "$(dirname "$0")/.."

DB_NAME=esignature
DB_USER=esignature
DB_PASSWORD=esignature

if ! command -v pg_ctlcluster >/dev/null 2>&1 || ! ls /usr/lib/postgresql/*/bin/postgres >/dev/null 2>&1; then
  apt-get update -qq
  DEBIAN_FRONTEND=noninteractive apt-get install -y -qq postgresql >/dev/null
fi

if ! pg_lsclusters -h | grep -q online; then
  cluster=$(pg_lsclusters -h | head -n1)
  if [ -z "$cluster" ]; then
    version=$(ls /usr/lib/postgresql | sort -V | tail -n1)
    pg_createcluster "$version" main >/dev/null
    cluster=$(pg_lsclusters -h | head -n1)
  fi
  pg_ctlcluster $(echo "$cluster" | awk '{print $1, $2}') start
fi
for _ in $(seq 1 30); do
  su postgres -c "psql -qtAc 'select 1'" >/dev/null 2>&1 && break
  sleep 1
done

if [ "$(su postgres -c "psql -qtAc \"select 1 from pg_roles where rolname='$DB_USER'\"")" != "1" ]; then
  su postgres -c "psql -qc \"create role $DB_USER login createdb password '$DB_PASSWORD'\""
fi
if [ "$(su postgres -c "psql -qtAc \"select 1 from pg_database where datname='$DB_NAME'\"")" != "1" ]; then
  su postgres -c "createdb -O $DB_USER $DB_NAME"
fi

for stub in stubs/*/start.sh; do
  [ -f "$stub" ] && bash "$stub"
done
echo "start.sh: ready"
