#!/usr/bin/env bash
# Sets this machine up for UpdateConsole and its tests, as root: PostgreSQL, standing in for SQL Server, with the
# login and the databases of src/Common/GlobalStaticMethods.cs, and PowerShell (pwsh) for the updates' scripts.
set -euo pipefail

if ! command -v pg_ctlcluster >/dev/null; then
  apt-get update
  DEBIAN_FRONTEND=noninteractive apt-get install -y postgresql
fi
# A server that ended without stopping leaves its socket's lock file, which can name a live process's id.
pg_isready -q || rm -f /var/run/postgresql/.s.PGSQL.*
service postgresql start
until pg_isready -q -h localhost; do sleep 1; done

sql() { runuser -u postgres -- psql -v ON_ERROR_STOP=1 -qAtc "$1"; }
sql "DO \$\$ BEGIN IF NOT EXISTS (SELECT FROM pg_roles WHERE rolname = 'nerp') THEN CREATE ROLE nerp LOGIN PASSWORD 'nerp'; END IF; END \$\$"
for db in NerpDashboard NerpCash; do
  [ "$(sql "SELECT 1 FROM pg_database WHERE datname = '$db'")" = 1 ] || sql "CREATE DATABASE \"$db\" OWNER nerp"
done

[ -x "$HOME/.dotnet/tools/pwsh" ] || dotnet tool install --global PowerShell --version 7.6.10
ln -sf "$HOME/.dotnet/tools/pwsh" /usr/local/bin/pwsh
