-- The collaboration requests (Common/RequestStatus.cs). RequestID is the bigint identity key: in SQLite an INTEGER PRIMARY KEY.
CREATE TABLE IF NOT EXISTS aspnet_Request_Status (
    RequestID INTEGER PRIMARY KEY AUTOINCREMENT,
    RequestedTo nvarchar(100),
    RequestedFrom nvarchar(100),
    Status nvarchar(10),
    RequestedOn datetime,
    Deleted bit
);
