using System.Collections.Generic;
using System.Xml.Linq;
using Intuit.LORVIVIO.Common;
using Intuit.LORVIVIO.WebStorage.Model;
using MobileSyncDepartment = Intuit.LORVIVIO.BusinessLogic.Model.Department;

namespace QBPOSShell.CloudSync
{
    /// <summary>
    /// Departments between the engine's XML, the company database's mobile-sync rows and the cloud
    /// record, on the model of the item converter.
    /// </summary>
    public static class DepartmentConvertor
    {
        /// <summary>
        /// Builds the POS Department record; the sync token is sent one higher than the stored value.
        /// </summary>
        public static XElement ToPOSXml(this Department department)
        {
            return new XElement("Department",
                department.SID.NonZeroToXml("DeptSID"),
                new XElement("DataState", department.DataState),
                new XElement("MobileSyncToken", department.SyncToken + 1),
                new XElement("MobileId", department.Id),
                new XElement("DeptName", department.Name),
                new XElement("DeptCode", department.Code));
        }

        /// <summary>
        /// Reads a POS Department record; the external key is "pos:" plus DeptSID.
        /// </summary>
        public static Department ToDepartment(this XElement xml)
        {
            return new Department
            {
                SID = xml.ElementLong("DeptSID"),
                ExternalKey = "pos:" + xml.ElementString("DeptSID"),
                DataState = xml.ElementString("DataState"),
                MetaData = new MetaData { LastUpdatedTime = xml.ElementDate("LastUpdatedMobile") },
                SyncToken = xml.ElementSyncToken("MobileSyncToken"),
                Id = xml.ElementId("MobileId"),
                Name = xml.ElementStringCloud("DeptName"),
                Code = xml.ElementStringCloud("DeptCode")
            };
        }

        /// <summary>
        /// Appends one cloud department to posDepartments for each mobile-sync row, in input order;
        /// a DataState of 1 is Deleted, any other Normal, none empty.
        /// </summary>
        public static void convertToDepartment(List<Department> posDepartments, List<MobileSyncDepartment> departments)
        {
            foreach (var dept in departments)
            {
                posDepartments.Add(new Department
                {
                    DataState = dept.DataState == null ? string.Empty : dept.DataState == 1 ? "Deleted" : "Normal",
                    SID = WebStorageCheckHelper.checkLong(dept.SID),
                    ExternalKey = "pos:" + WebStorageCheckHelper.checkStringReturnNoSpace(dept.SID.ToString()),
                    MetaData = new MetaData { LastUpdatedTime = WebStorageCheckHelper.checkDateTime(dept.LastUpdateMobile) },
                    SyncToken = WebStorageCheckHelper.checkSyncToken(dept.MobileSyncToken),
                    Id = WebStorageCheckHelper.checkId(dept.MobileId),
                    Name = WebStorageCheckHelper.checkString(dept.DeptName),
                    Code = WebStorageCheckHelper.checkString(dept.DeptCode)
                });
            }
        }
    }
}
