#!/bin/bash
# ./run.sh starts the site at http://127.0.0.1:8080/stubs/SignIn.aspx; ./run.sh test also loads tests/data.sql, runs the tests and stops the site.
cd "$(dirname "$0")"
root=$PWD
runuser -u postgres -- test -r "$root/web.config" || { d=$root; while [ "$d" != / ]; do chmod o+x "$d"; d=$(dirname "$d"); done; }
stop() { nginx -c /tmp/backoffice-nginx.conf -s stop 2> /dev/null; pkill -f fastcgi-mono-server4; sleep 1; }
sql() { runuser -u postgres -- psql -q -v ON_ERROR_STOP=1 -d backoffice -c "set role backoffice; set client_min_messages = warning" "$@"; }
service postgresql start
runuser -u postgres -- psql -q -c "do \$\$ begin if not exists (select from pg_roles where rolname = 'backoffice') then create role backoffice login password 'backoffice'; end if; end \$\$"
runuser -u postgres -- psql -tAc "select 1 from pg_database where datname = 'backoffice'" | grep -q 1 || runuser -u postgres -- createdb -O backoffice backoffice
runuser -u postgres -- psql -q -d backoffice -c "grant execute on function pg_read_file(text) to backoffice; grant pg_read_server_files to backoffice"
sql -f db/schema.sql || exit 1
dotnet build site.csproj -nologo -v q || exit 1
stop
mkdir -p Documents /tmp/backoffice-csv && chown postgres Documents /tmp/backoffice-csv
cat > /tmp/backoffice-nginx.conf <<CONF
pid /tmp/backoffice-nginx.pid;
events {}
http {
  server {
    listen 127.0.0.1:8080;
    location / {
      include /etc/nginx/fastcgi_params;
      fastcgi_param PATH_INFO "";
      fastcgi_param SCRIPT_FILENAME $root\$fastcgi_script_name;
      fastcgi_pass 127.0.0.1:9000;
    }
  }
}
CONF
runuser -u postgres -- setsid fastcgi-mono-server4 /applications=/:$root /socket=tcp:127.0.0.1:9000 > /tmp/backoffice-fastcgi.log 2>&1 &
nginx -c /tmp/backoffice-nginx.conf 2> /tmp/backoffice-nginx.log || exit 1
for i in $(seq 90); do curl -sf -o /dev/null http://127.0.0.1:8080/stubs/SignIn.aspx && break; sleep 2; done
[ "$1" = test ] || { echo "Site: http://127.0.0.1:8080/stubs/SignIn.aspx"; exit 0; }
sql -f tests/data.sql
dotnet test tests -nologo 2>&1 | tee /tmp/backoffice-test.log
rc=${PIPESTATUS[0]}
stop
service postgresql stop
passed=$(grep -o 'Passed: *[0-9]*' /tmp/backoffice-test.log | tail -1 | grep -o '[0-9]*$')
failed=$(grep -o 'Failed: *[0-9]*' /tmp/backoffice-test.log | tail -1 | grep -o '[0-9]*$')
echo "${passed:-0} passed, ${failed:-1} failed"
exit $rc
