create table if not exists tbl_master_company (id varchar(50) primary key, name varchar(100));
create table if not exists tbl_master_branch (id serial primary key, name varchar(100));
create table if not exists tbl_master_groupmaster (gpm_id serial primary key, gpm_Description varchar(100), gpm_Type varchar(50));
create table if not exists clients (id serial primary key, name varchar(100), code varchar(30), branch_id int references tbl_master_branch, company_id varchar(50) references tbl_master_company);
create table if not exists client_segments (client_id int references clients, segment varchar(50));
create table if not exists client_groups (client_id int references clients, group_id int references tbl_master_groupmaster);
create table if not exists commodities (id serial primary key, name varchar(50));
create table if not exists Trans_ExchangeTrades (ExchangeTrades_CompanyID varchar(50), segment int, trade_id varchar(50), trade_date date,
  client_id int references clients, commodity_id int references commodities, expiry date, buy_sell char(1), quantity numeric, price numeric,
  ctt numeric, modify_user int, modify_time timestamp);

create or replace function ctt_import(p_file varchar, p_user int, p_segment int, p_company varchar, p_new boolean) returns table (result text) as $$
declare
  x record;
  f text[];
  fmt text := case when p_new then 'DD-MM-YYYY' else 'DDMMYYYY' end;
  client int;
  commodity int;
  n int := 0;
  m int := 0;
begin
  for x in select btrim(l, E' \r') l, o from unnest(string_to_array(pg_read_file(p_file), '^')) with ordinality u(l, o) loop
    continue when x.l = '' or (p_new and x.o = 1);
    f := string_to_array(x.l, ',');
    select id into client from clients where code = btrim(f[3]) and company_id = p_company;
    select id into commodity from commodities where name = btrim(f[4]);
    if client is null or commodity is null then
      m := m + 1;
      continue;
    end if;
    delete from Trans_ExchangeTrades where ExchangeTrades_CompanyID = p_company and segment = p_segment and trade_id = btrim(f[1]);
    insert into Trans_ExchangeTrades values (p_company, p_segment, btrim(f[1]), to_date(btrim(f[2]), fmt), client, commodity,
      to_date(btrim(f[5]), fmt), upper(btrim(f[6])), f[7]::numeric, f[8]::numeric, f[9]::numeric, p_user, now());
    n := n + 1;
  end loop;
  return query select case when n + m = 0 then 'Error|No trade rows in the file' else format('Success|%s trades imported, %s skipped', n, m) end;
exception when others then
  return query select 'Error|' || sqlerrm;
end $$ language plpgsql;

create or replace function Import_CTT_ICEX("FilePath" varchar, "ModifyUser" int, "ExcSegmt" int, "ExchangeTrades_CompanyID" varchar)
returns table (result text) as $$ select * from ctt_import($1, $2, $3, $4, false) $$ language sql;

create or replace function Import_CTT_ICEX_new("FilePath" varchar, "ModifyUser" int, "ExcSegmt" int, "ExchangeTrades_CompanyID" varchar)
returns table (result text) as $$ select * from ctt_import($1, $2, $3, $4, true) $$ language sql;

create or replace function Process_SpreadOffsetTrades("date" varchar, "segment" varchar, "Companyid" varchar, "ClientsID" varchar,
  "MasterSegment" varchar, "UserID" int, "GenerateOrDelete" varchar)
returns table ("Client" text, "Commodity" text, "Expiry" text, "Buy Qty" int, "Sell Qty" int, "Net Qty" int, "Offset Qty" int) as $$
with p as (select split_part($7, '~', 2) by, string_to_array(split_part($7, '~', 3), ',') ids, split_part($7, '~', 4) typ,
  string_to_array(split_part($7, '~', 5), ',') assets),
e as (select c.name || ' (' || c.code || ')' client, m.name commodity, t.expiry,
    sum(case when t.buy_sell = 'B' then t.quantity else 0 end)::int b, sum(case when t.buy_sell = 'S' then t.quantity else 0 end)::int s
  from Trans_ExchangeTrades t join clients c on c.id = t.client_id join commodities m on m.id = t.commodity_id, p
  where t.trade_date = $1::date and t.segment = $2::int and t.ExchangeTrades_CompanyID = $3
    and (p.assets[1] = 'ALL' or m.id::text = any(p.assets))
    and (p.ids[1] = 'ALL' and (p.by <> 'GROUP' or p.typ = '')
      or p.by = 'BRANCH' and c.branch_id::text = any(p.ids)
      or p.by = 'CLIENT' and c.id::text = any(p.ids)
      or p.by = 'GROUP' and exists (select from client_groups g join tbl_master_groupmaster gm on gm.gpm_id = g.group_id
        where g.client_id = c.id and (p.ids[1] = 'ALL' or gm.gpm_id::text = any(p.ids)) and (p.typ = '' or gm.gpm_Type = p.typ)))
  group by 1, 2, 3),
w as (select e.*, b - s net, sum(greatest(b - s, 0)) over k longs, sum(greatest(s - b, 0)) over k shorts
  from e window k as (partition by client, commodity))
select client, commodity, to_char(expiry, 'DD-MM-YYYY'), b, s, net,
  case when net > 0 then least(net, shorts) else least(-net, longs) end::int
from w where longs > 0 and shorts > 0 order by client, commodity, expiry
$$ language sql;
