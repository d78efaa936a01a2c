insert into syslogins (sid, name, password) values (1, 'sa', 'StandIn1'), (2, 'robin', 'robin1'), (3, 'kim', 'kim1');
