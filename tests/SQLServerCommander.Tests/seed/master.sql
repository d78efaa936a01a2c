insert into syslogins (sid, name, password) values (1, 'tester', 'secret'), (2, 'lee', 'x'), (3, 'max', 'x');
