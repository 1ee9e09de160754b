/*
 * Carries one audit record: message, type, workstation, related patient, user, table and row ids,
 * and change text; the workstation defaults to the machine name.
 */
using System;

namespace cyviRix.FrameworkBO.Services.Auditing.Models
{
	public class AuditEntryDto
	{
		private string workstation;

		public string Message { get; set; }

		public string AuditType { get; set; }

		public string Workstation
		{
			get
			{
				// The full value is stored, but reads return at most 50 characters, so a
				// 60-character machine name reads back as its first 50.
				if (workstation.Length <= 50)
				{
					return workstation;
				}
				return workstation.Substring(0, 50);
			}
			set
			{
				workstation = value;
			}
		}

		public Guid PatientUid { get; set; }

		public string Changes { get; set; }

		public Guid UserUid { get; set; }

		public string TableName { get; set; }

		public Guid RowUid { get; set; }

		public AuditEntryDto()
		{
			Changes = string.Empty;
			Workstation = Environment.MachineName;
		}
	}
}
