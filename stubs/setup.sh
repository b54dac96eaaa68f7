#!/bin/bash
# Stands in for the SQL Server that LANREVO was written against: makes the PostgreSQL databases that the
# System.Data.SqlClient stand-in (stubs/SqlClient) connects to. Run as root; safe to run again (the databases are made anew).
set -e
HERE="$(cd "$(dirname "$0")" && pwd)"
ROOT="$(cd "$HERE/.." && pwd)"

# The role and password are the ones 004_lanrevo/SemperCRS.config gives (DBUSER, DBPASSWORD).
DBUSER=sa
DBPASS='<password>'

export PGOPTIONS='-c client_min_messages=warning'
psql_as_postgres() { runuser -u postgres -- psql -X -q -v ON_ERROR_STOP=1 "$@"; }

# Start PostgreSQL (each Debian cluster that is down) and wait until it answers.
pg_lsclusters -h | while read ver name port status rest; do
    [ "$status" = online ] || pg_ctlcluster "$ver" "$name" start
done
for i in $(seq 1 30); do
    runuser -u postgres -- pg_isready -q && break
    sleep 1
done

# sa is SQL Server's system administrator: a superuser here too, reached with its password over TCP.
psql_as_postgres -d postgres <<SQL
DO \$\$
BEGIN
    IF NOT EXISTS (SELECT 1 FROM pg_roles WHERE rolname = '$DBUSER') THEN
        CREATE ROLE $DBUSER LOGIN SUPERUSER;
    END IF;
END \$\$;
ALTER ROLE $DBUSER WITH LOGIN SUPERUSER PASSWORD '$DBPASS';
DROP DATABASE IF EXISTS "LordaliaCRS" WITH (FORCE);
DROP DATABASE IF EXISTS "LordaliaWebHD" WITH (FORCE);
CREATE DATABASE "LordaliaCRS" OWNER $DBUSER;
CREATE DATABASE "LordaliaWebHD" OWNER $DBUSER;
SQL

for db in LordaliaCRS LordaliaWebHD; do
    psql_as_postgres -d "$db" < "$HERE/SqlClient/compat.sql"
done

# The schema: webhd.sql into LordaliaWebHD, every other file into LordaliaCRS, in name order.
for f in "$ROOT"/004_lanrevo/db/*.sql; do
    [ -e "$f" ] || continue
    if [ "$(basename "$f")" = "webhd.sql" ]; then db=LordaliaWebHD; else db=LordaliaCRS; fi
    echo "loading $(basename "$f") into $db"
    psql_as_postgres -d "$db" < "$f"
done

# The host names the code connects to.
[ -z "$(tail -c1 /etc/hosts)" ] || echo >> /etc/hosts
for h in db.booking.example services.booking.example services.lordalia.example; do
    grep -qE "^127\.0\.0\.1[[:space:]]+$h([[:space:]]|\$)" /etc/hosts || echo "127.0.0.1 $h" >> /etc/hosts
done
echo "databases LordaliaCRS and LordaliaWebHD ready"
