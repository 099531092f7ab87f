#!/usr/bin/env bash
# Starts Back end on this machine: MariaDB (with the project's schema), the SQL Server stand-in,
# the eBoss stand-in, and the WCF service under fastcgi-mono-server4 behind nginx.
#   ./start.sh            install what is missing, build, start, print the address; Ctrl-C stops it all
#   ./start.sh --detach   the same, but return once the service answers (stop it with ./start.sh stop)
#   ./start.sh stop       stop what a detached start started
# Ports: the same values stand in SELNOLOR.Domain.Basic/Web.config.
set -euo pipefail
export PATH="$PATH:/usr/sbin:/sbin"
ROOT=$(cd "$(dirname "$0")" && pwd)
RUN=$ROOT/.run
WEB=$ROOT/SELNOLOR.Domain.Basic
DB_PORT=3307 TDS_PORT=1433 EBOSS_PORT=8091 FCGI_PORT=9090 HTTP_PORT=8090
EBOSS_UID=b2bapi EBOSS_PWD=b2bapi-secret
URL=http://127.0.0.1:$HTTP_PORT/SELNOLORServiceImpl.svc

stop() {
    for name in nginx fastcgi eboss sqlserver mariadb; do
        if [ -f "$RUN/$name.pid" ]; then
            kill -- -"$(cat "$RUN/$name.pid")" 2>/dev/null || kill "$(cat "$RUN/$name.pid")" 2>/dev/null || true
            rm -f "$RUN/$name.pid"
        fi
    done
    rm -f "$RUN/READY"
}

if [ "${1:-}" = stop ]; then stop; exit 0; fi

fail() { echo "start.sh: $*" >&2; stop; exit 1; }

# waits until command "$2..." succeeds, for the part named $1
wait_for() {
    local what=$1; shift
    for _ in $(seq 1 120); do
        if "$@" >/dev/null 2>&1; then return 0; fi
        sleep 1
    done
    fail "$what did not come up (logs in $RUN)"
}

# starts "$2..." in the background, logging to $RUN/$1.log, its id in $RUN/$1.pid
launch() {
    local name=$1; shift
    setsid "$@" >"$RUN/$name.log" 2>&1 &
    echo $! >"$RUN/$name.pid"
}

missing=()
command -v mono >/dev/null || missing+=(mono-complete)
command -v fastcgi-mono-server4 >/dev/null || missing+=(mono-fastcgi-server4)
command -v nginx >/dev/null || missing+=(nginx-light)
command -v mariadbd >/dev/null || missing+=(mariadb-server)
if [ ${#missing[@]} -gt 0 ]; then
    apt-get update -qq
    DEBIAN_FRONTEND=noninteractive apt-get install -y -qq "${missing[@]}" >/dev/null
fi

dotnet build "$ROOT/SELNOLOR.Domain.Basic" -c Release -v q -nologo
for stub in sqlserver eboss; do
    [ -d "$ROOT/stubs/$stub" ] && dotnet build "$ROOT/stubs/$stub" -c Release -v q -nologo
done

stop
mkdir -p "$RUN/mariadb" "$RUN/nginx"
trap 'echo; echo "stopping"; stop; exit 0' INT TERM

# MariaDB, in a data folder of its own
if [ ! -d "$RUN/mariadb/data/mysql" ]; then
    mariadb-install-db --no-defaults --datadir="$RUN/mariadb/data" --user=root --auth-root-authentication-method=normal >"$RUN/mariadb-install.log" 2>&1 \
        || fail "mariadb-install-db failed"
fi
launch mariadb /usr/sbin/mariadbd --no-defaults --datadir="$RUN/mariadb/data" --socket="$RUN/mariadb/mysqld.sock" \
    --port=$DB_PORT --bind-address=127.0.0.1 --lower-case-table-names=1 --user=root --skip-log-error
wait_for MariaDB mariadb -S "$RUN/mariadb/mysqld.sock" -uroot -e "select 1"
mariadb -S "$RUN/mariadb/mysqld.sock" -uroot -e "CREATE DATABASE IF NOT EXISTS b2b;
    CREATE USER IF NOT EXISTS 'b2b'@'%' IDENTIFIED BY 'b2b'; CREATE USER IF NOT EXISTS 'b2b'@'localhost' IDENTIFIED BY 'b2b';
    GRANT ALL ON *.* TO 'b2b'@'%'; GRANT ALL ON *.* TO 'b2b'@'localhost';"
for sql in "$WEB"/Database/*.sql; do
    [ -e "$sql" ] || continue
    mariadb -S "$RUN/mariadb/mysqld.sock" -uroot b2b <"$sql" || fail "loading $sql failed"
done

if [ -d "$ROOT/stubs/sqlserver" ]; then
    launch sqlserver dotnet "$ROOT/stubs/sqlserver/bin/Release/net10.0/SqlServerStub.dll" $TDS_PORT $DB_PORT
    wait_for "SQL Server stand-in" bash -c "exec 3<>/dev/tcp/127.0.0.1/$TDS_PORT"
fi
if [ -d "$ROOT/stubs/eboss" ]; then
    launch eboss dotnet "$ROOT/stubs/eboss/bin/Release/net10.0/EBossStub.dll" $EBOSS_PORT $EBOSS_UID $EBOSS_PWD
    wait_for "eBoss stand-in" bash -c "exec 3<>/dev/tcp/127.0.0.1/$EBOSS_PORT"
fi

# Mono's WCF crashes the server when ASP.NET recycles the app after a rebuild changes bin/: start it again then
launch fastcgi bash -c "while true; do fastcgi-mono-server4 /applications=/:'$WEB' /socket=tcp:127.0.0.1:$FCGI_PORT; sleep 1; done"
sed -e "s#@RUN@#$RUN#g" -e "s#@WEB@#$WEB#g" -e "s#@HTTP_PORT@#$HTTP_PORT#g" -e "s#@FCGI_PORT@#$FCGI_PORT#g" \
    "$ROOT/nginx.conf" >"$RUN/nginx/nginx.conf"
launch nginx nginx -p "$RUN/nginx" -c "$RUN/nginx/nginx.conf" -g "daemon off;"
# the service answers once a SOAP call of CheckMyBalance(100, 50, 3, 120) gives 1
ENVELOPE='<s:Envelope xmlns:s="http://schemas.xmlsoap.org/soap/envelope/"><s:Body><CheckMyBalance xmlns="http://tempuri.org/"><DepositBalance>100</DepositBalance><AvailableCreditBalance>50</AvailableCreditBalance><PaymentCycleDays>3</PaymentCycleDays><BookingAmount>120</BookingAmount></CheckMyBalance></s:Body></s:Envelope>'
wait_for "the service" bash -c "curl -s --max-time 60 -H 'Content-Type: text/xml; charset=utf-8' \
    -H 'SOAPAction: \"http://tempuri.org/IB2BTMPService/CheckMyBalance\"' --data '$ENVELOPE' '$URL' | grep -q '<CheckMyBalanceResult>1<'"

touch "$RUN/READY"
echo "Back end is up at $URL"
if [ "${1:-}" = --detach ]; then
    trap - INT TERM
    exit 0
fi
echo "Ctrl-C stops it."
while true; do sleep 3600 & wait $!; done
