-- Sample data for a start on this machine; @MACHINE@ is replaced by this machine's name.
INSERT Company (Name, DesignComp, SMTPServer, SMTPUserID, EmailPassword, SMTPFromAddress, SMTPPort, SSL, AutoReportsOff)
VALUES ('Dralanix Sample Co', '@MACHINE@', '127.0.0.1', 'reports', 'secret', 'reports@dralanix.test', 2525, 0, 0);

INSERT Report (Name, MyGroup, Description, Daily, Weekly, Monthly, DayOfWeek, DayOfMonth, PrintTime, ADateRange,
    AStartRange1, AEndRange1, AStartRange2, AEndRange2, ToPrint, ToEmail, ToFile, AutoGenerateName,
    EmailAddress, FileName, FileType, DateField, Field1, Field2)
VALUES ('Sales.rpt', 'Sales', 'Daily sales', 1, 0, 0, 0, 0, '2000-01-01 06:00', 3,
    '1', '15', 'V1', 'V9', 0, 0, 1, 0,
    'V1;ADMIN', '/tmp/Sales', 'Csv', 'Report.PrintTime', 'Report.DayOfMonth', 'Vend.MyNo');

INSERT Vend (MyNo, Name, EMail) VALUES ('V1', 'First Vendor', 'vendor@example.test');
INSERT MyUser (MyUser, EMail) VALUES ('ADMIN', 'admin@example.test');
