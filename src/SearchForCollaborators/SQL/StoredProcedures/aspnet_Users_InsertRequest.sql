-- aspnet_Users_InsertRequest(@RequestedTo, @RequestedFrom, @RequestID OUTPUT): records a pending request, hidden
-- (Deleted = 1) until its mail has been sent, and gives its RequestID.
INSERT INTO aspnet_Request_Status (RequestedTo, RequestedFrom, Status, RequestedOn, Deleted)
VALUES (@RequestedTo, @RequestedFrom, 'Pending', datetime('now'), 1);
SELECT last_insert_rowid() AS RequestID;
