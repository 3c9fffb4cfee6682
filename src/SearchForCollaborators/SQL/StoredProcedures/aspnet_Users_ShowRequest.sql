-- aspnet_Users_ShowRequest(@RequestedFrom): the requests that user sent and that are not deleted, newest first.
SELECT RequestID, RequestedTo, Status, RequestedOn
FROM aspnet_Request_Status
WHERE RequestedFrom = @RequestedFrom AND Deleted = 0
ORDER BY RequestedOn DESC, RequestID DESC;
