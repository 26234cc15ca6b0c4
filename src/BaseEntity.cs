/*
 * Base entity with an ID, a name, an Active flag that starts true, and creator and modifier
 * stamps; ID and all four stamps carry DWAudit with Skipped set.
 */
using System;
namespace DordaTec.Common
{
	public class BaseEntity : ICloneable
	{
		#region Public Properties

		[DWAudit(Skipped = true)]
		public virtual int ID { get; set; }
		public virtual string Name { get; set; }
		public virtual bool Active { get; set; } = true;
		[DWAudit(Skipped = true)]
		public int CreatedBy { get; set; }
		[DWAudit(Skipped = true)]
		public DateTime CreatedOn { get; set; }
		[DWAudit(Skipped = true)]
		public int ModifiedBy { get; set; }
		[DWAudit(Skipped = true)]
		public DateTime ModifiedOn { get; set; }
		/// <summary>
		/// MemberwiseClone is shallow, so a clone shares any reference-typed values.
		/// </summary>
		public virtual object Clone() => this.MemberwiseClone();
		#endregion
	}
}
