#!/usr/bin/env bash
# Arranca (start, por defecto) o para (stop) el PostgreSQL/PostGIS de SeltaRa en 127.0.0.1:5433,
# con sus datos en .pgdata/. La primera vez crea la base de datos seltara (usuario y clave seltara)
# desde SeltaRa.DAO/resources/seltara.sql.
set -e
cd "$(dirname "$0")"
data="$PWD/.pgdata"
bin=/usr/lib/postgresql/15/bin
pg() { su postgres -s /bin/sh -c "$*"; }
case "${1:-start}" in
  start)
    if [ ! -f "$data/PG_VERSION" ]; then
      mkdir -p "$data" && chown postgres "$data" && chmod 700 "$data"
      pg "$bin/initdb -D '$data' -U postgres -E UTF8 --auth-local=trust --auth-host=scram-sha-256" > /dev/null
      nuevo=1
    fi
    pg "$bin/pg_ctl -D '$data' status" > /dev/null ||
      pg "$bin/pg_ctl -D '$data' -l '$data/server.log' -w -o \"-c listen_addresses=127.0.0.1 -p 5433 -k /tmp\" start" > /dev/null
    if [ -n "${nuevo:-}" ]; then
      pg "$bin/psql -h /tmp -p 5433 -q -c \"CREATE ROLE seltara LOGIN PASSWORD 'seltara'\" -c 'CREATE DATABASE seltara OWNER seltara'"
      pg "$bin/psql -h /tmp -p 5433 -q -d seltara -c 'CREATE EXTENSION postgis'"
      pg "$bin/psql -h /tmp -p 5433 -q -v ON_ERROR_STOP=1 -U seltara -d seltara -f -" < SeltaRa.DAO/resources/seltara.sql
    fi
    echo "PostgreSQL de SeltaRa en 127.0.0.1:5433"
    ;;
  stop)
    pg "$bin/pg_ctl -D '$data' -w stop"
    ;;
esac
