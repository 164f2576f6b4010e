#!/usr/bin/env bash
# Builds and runs the tests. Where PostgreSQL is installed it is started on loopback if it isn't
# running, and the tests' role and database (password auth on 127.0.0.1) are made anew.
set -e
cd "$(dirname "$0")/.."
if command -v pg_lsclusters >/dev/null; then
	read -r version cluster port status <<<"$(pg_lsclusters -h | awk 'NR==1 {print $1, $2, $3, $4}')"
	# A cluster that is down holds no socket lock; one left by a machine image would stop the start.
	[ "$status" = online ] || { rm -f "/var/run/postgresql/.s.PGSQL.$port.lock"; pg_ctlcluster "$version" "$cluster" start; }
	as_postgres() { (cd / && runuser -u postgres -- "$@"); }
	as_postgres psql -qc "DROP DATABASE IF EXISTS tjudge_test WITH (FORCE)"
	as_postgres psql -qc "DO \$\$BEGIN IF NOT EXISTS (SELECT FROM pg_roles WHERE rolname = 'tjudge') THEN CREATE ROLE tjudge LOGIN PASSWORD 'tjudge'; END IF; END\$\$"
	as_postgres psql -qc "CREATE DATABASE tjudge_test OWNER tjudge"
fi
dotnet test tests/T_Judge.Tests
