#!/usr/bin/env bash
# Run as root: installs Debian's PostgreSQL if it is missing, creates and starts its cluster, creates
# the role and database of the default connection string, and loads the schema and the business
# log of the stubs afresh.
set -euo pipefail
cd "$(dirname "$0")/.."
if ! ls /usr/lib/postgresql/*/bin/postgres >/dev/null 2>&1; then
    apt-get update && DEBIAN_FRONTEND=noninteractive apt-get install -y postgresql
fi
version=$(ls /usr/lib/postgresql | sort -n | tail -n 1)
pg_lsclusters -h | grep -q "^$version main" || pg_createcluster "$version" main
if ! pg_lsclusters -h | grep -q "^$version main .* online"; then
    # A socket lock left by a server that no longer runs (the machine stopped with it) blocks the start.
    pgrep -x postgres >/dev/null || rm -f /var/run/postgresql/.s.PGSQL.*.lock
    pg_ctlcluster "$version" main start
fi
su postgres -c "psql -q -v ON_ERROR_STOP=1" <<'SQL'
SELECT 'CREATE ROLE salestore LOGIN PASSWORD ''salestore''' WHERE NOT EXISTS (SELECT FROM pg_roles WHERE rolname = 'salestore') \gexec
SELECT 'CREATE DATABASE salestore OWNER salestore' WHERE NOT EXISTS (SELECT FROM pg_database WHERE datname = 'salestore') \gexec
SQL
PGOPTIONS=--client-min-messages=warning PGPASSWORD=salestore psql -q -h localhost -U salestore -d salestore -v ON_ERROR_STOP=1 -f db/schema.sql -f stubs/businesslog.sql
