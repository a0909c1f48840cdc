#!/usr/bin/env bash
# Starts the local PostgreSQL when it is not running and loads the sample repository database that
# host/db-options.xml points at (database docushare, user exporter).
set -euo pipefail
cd "$(dirname "$0")"
pg_isready -q -h localhost || service postgresql start >/dev/null
for i in $(seq 30); do pg_isready -q -h localhost && break; sleep 1; done
as_postgres() { if [ "$(id -u)" = 0 ]; then su postgres -c "$1"; else sudo -u postgres sh -c "$1"; fi; }
as_postgres "psql -tAc \"select 1 from pg_roles where rolname='exporter'\" | grep -q 1 || psql -qc \"create role exporter login password 'exporter'\""
as_postgres "psql -tAc \"select 1 from pg_database where datname='docushare'\" | grep -q 1 || psql -qc 'create database docushare owner exporter'"
PGPASSWORD=exporter psql -h localhost -U exporter -d docushare -q -v ON_ERROR_STOP=1 -f sample-repository.sql 2>&1 | grep -v "NOTICE\|drop cascades" || true
