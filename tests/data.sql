truncate Trans_ExchangeTrades, client_groups, client_segments, clients, commodities, tbl_master_groupmaster, tbl_master_branch, tbl_master_company restart identity;
insert into tbl_master_company values ('C1', 'Test Company'), ('C2', 'Other Company');
insert into tbl_master_branch (name) values ('North'), ('South');
insert into tbl_master_groupmaster (gpm_Description, gpm_Type) values ('Family A', 'FAMILY'), ('Dealer X', 'DEALER');
insert into clients (name, code, branch_id, company_id) values ('Asha', 'A01', 1, 'C1'), ('Bala', 'B02', 2, 'C1'), ('Chen', 'C03', 1, 'C1'), ('Dev', 'D04', 1, 'C2');
insert into client_segments select id, 'ICEX - COMM' from clients;
insert into client_groups values (1, 1), (2, 2), (3, 2);
insert into commodities (name) values ('GOLD'), ('SILVER');
