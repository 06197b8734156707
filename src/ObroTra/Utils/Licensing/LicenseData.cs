/*
 * License record persisted with data contract serialization: key, holder, type, machine binding,
 * subscription expiry, check timestamps and allowed extensions, with an optional nested previous
 * record. Every member sets EmitDefaultValue false, so null strings, zero counts, false flags and
 * DateTime.MinValue times are left out of the output.
 */
using System;
using System.Runtime.Serialization;
using System.Collections.Generic;

namespace ObroTra.Utils.Licensing
{

    [Serializable]
    [DataContract]
	public class LicenseData
	{

		[DataMember(EmitDefaultValue = false)]
		public string m_licenseKey;

		[DataMember(EmitDefaultValue = false)]
		public string m_emailID;

		[DataMember(EmitDefaultValue = false)]
		public string m_companyName;

		[DataMember(EmitDefaultValue = false)]
		public string m_licenseType;

		[DataMember(EmitDefaultValue = false)]
		public string m_pDateStr;

		/// <summary>
		/// Starts at 250 for a newly constructed object. A value of 0 is left out of the output
		/// like any other default.
		/// </summary>
		[DataMember(EmitDefaultValue = false)]
		public int m_remainingDownloads = 250;

		[DataMember(EmitDefaultValue = false)]
		public DateTime m_subscriptionExpirationTime = DateTime.MinValue;

		[DataMember(EmitDefaultValue = false)]
		public LicenseData m_oldLicenseData;

		[DataMember(EmitDefaultValue = false)]
		public string m_machineId;

		[DataMember(EmitDefaultValue = false)]
		public string m_validatedWithServerCode;

		[DataMember(EmitDefaultValue = false)]
		public DateTime m_lastSubCheckTime = DateTime.MinValue;

		[DataMember(EmitDefaultValue = false)]
        public DateTime m_lastSubCheckTimeSuccess = DateTime.MinValue;

		[DataMember(EmitDefaultValue = false)]
		public DateTime m_lastLicCheckTime = DateTime.MinValue;

		[DataMember(EmitDefaultValue = false)]
		public DateTime m_lastLicCheckTimeSuccess = DateTime.MinValue;

		[DataMember(EmitDefaultValue = false)]
		public string m_remainingV;

		[DataMember(EmitDefaultValue = false)]
		public List<string> m_extensions;

		/// <summary>
		/// Stored under the member name m_vwscByp rather than the field name.
		/// </summary>
		[DataMember(Name = "m_vwscByp", EmitDefaultValue = false)]
		public string ValidationBypass;

		[DataMember(EmitDefaultValue = false)]
		public string m_machineName;

		[DataMember(EmitDefaultValue = false)]
		public string m_subRef;

		[DataMember(EmitDefaultValue = false)]
		public bool m_maxMachineCountReached;

		/// <summary>
		/// Has no DataMember attribute, so data contract output leaves it out. NonSerialized also
		/// excludes it from binary serialization.
		/// </summary>
		[NonSerialized]
        public bool m_signedTrial = false;



    }
}
