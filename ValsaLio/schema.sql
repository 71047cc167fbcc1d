-- The tables that ValsaLio and ValriRex read and write, in SQL Server's types.
CREATE TABLE Version (
    Program varchar(50) NULL,
    ComputerName varchar(50) NULL,
    Version varchar(50) NULL,
    LastStartup datetime NULL
);

CREATE TABLE Company (
    Name varchar(100) NULL,
    DesignComp varchar(50) NULL,
    SMTPServer varchar(100) NULL,
    SMTPUserID varchar(100) NULL,
    EmailPassword varchar(100) NULL,
    SMTPFromAddress varchar(100) NULL,
    SMTPPort int NULL,
    SSL bit NULL,
    AutoReportsOff bit NULL
);

CREATE TABLE Report (
    Name varchar(100) NOT NULL,
    MyGroup varchar(50) NOT NULL,
    Description varchar(200) NULL,
    Daily bit NULL,
    Weekly bit NULL,
    Monthly bit NULL,
    DayOfWeek int NULL,
    DayOfMonth int NULL,
    PrintTime datetime NULL,
    ADateRange int NULL,
    AStartDate datetime NULL,
    AEndDate datetime NULL,
    AStartRange1 varchar(50) NULL,
    AEndRange1 varchar(50) NULL,
    AStartRange2 varchar(50) NULL,
    AEndRange2 varchar(50) NULL,
    ToPrint bit NULL,
    ToEmail bit NULL,
    ToFile bit NULL,
    AutoGenerateName bit NULL,
    EmailAddress varchar(500) NULL,
    FileName varchar(260) NULL,
    FileType varchar(50) NULL,
    DateField varchar(100) NULL,
    Field1 varchar(100) NULL,
    Field2 varchar(100) NULL
);

CREATE TABLE Custom (
    Name varchar(100) NOT NULL,
    MyGroup varchar(50) NOT NULL,
    Description varchar(200) NULL,
    Daily bit NULL,
    Weekly bit NULL,
    Monthly bit NULL,
    DayOfWeek int NULL,
    DayOfMonth int NULL,
    PrintTime datetime NULL,
    ADateRange int NULL,
    AStartDate datetime NULL,
    AEndDate datetime NULL,
    AStartRange1 varchar(50) NULL,
    AEndRange1 varchar(50) NULL,
    AStartRange2 varchar(50) NULL,
    AEndRange2 varchar(50) NULL,
    ToPrint bit NULL,
    ToEmail bit NULL,
    ToFile bit NULL,
    AutoGenerateName bit NULL,
    EmailAddress varchar(500) NULL,
    FileName varchar(260) NULL,
    FileType varchar(50) NULL,
    DateField varchar(100) NULL,
    Field1 varchar(100) NULL,
    Field2 varchar(100) NULL
);

CREATE TABLE Vend (
    MyNo varchar(20) NOT NULL,
    Name varchar(100) NULL,
    EMail varchar(500) NULL
);

CREATE TABLE MyUser (
    MyUser varchar(20) NOT NULL,
    EMail varchar(500) NULL
);
