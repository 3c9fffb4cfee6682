/*
 * LINQ to SQL mapping for the aspnet_Request_Status table. Each property maps to the column of the
 * same name, and the DataContext queries in this project load and update it.
 */
using System;
using System.Data.Linq;
using System.Data.Linq.Mapping;
namespace SearchForCollaborators
{
    [Table(Name = "aspnet_Request_Status")]
    class RequestStatus
    {
        private string _RequestedTo;
        private string _RequestedFrom;
        private string _Status;
        private DateTime _RequestedOn;
        private decimal _RequestID;
        private bool _Deleted;

        [Column(DbType = "nvarchar(100)")]
        public string RequestedTo
        {
            get { return _RequestedTo; }
            set { _RequestedTo = value; }
        }

        [Column(DbType = "nvarchar(100)")]
        public string RequestedFrom
        {
            get { return _RequestedFrom; }
            set { _RequestedFrom = value; }
        }

        [Column(DbType = "nvarchar(10)")]
        public string Status
        {
            get { return _Status; }
            set { _Status = value; }
        }

        [Column(DbType = "DateTime")]
        public DateTime RequestedOn
        {
            get { return _RequestedOn; }
            set { _RequestedOn = value; }
        }

        /// <summary>
        /// LINQ to SQL needs this primary key to track and update rows. IsDbGenerated means the
        /// database assigns the BigInt identity, which is held here as a decimal.
        /// </summary>
        [Column(DbType = "BigInt NOT NULL IDENTITY", IsPrimaryKey = true, IsDbGenerated = true)]
        public decimal RequestID // BigInt Idendity column in the table
        {
            get { return _RequestID; }

            set { _RequestID = value; }
        }

        [Column(DbType = "Bit")]
        public bool Deleted
        {
            get { return _Deleted; }
            set { _Deleted = value; }
        }
    }
}
