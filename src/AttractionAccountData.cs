/*
 * Stores an account's credentials, identifiers and expiry text; IdAndName and Expired are derived
 * from these fields and are skipped by XML serialization.
 */
using System;

namespace TorraTo.ROWebLogin{
	public class AttractionAccountData{
		public string Id { get; set; }
		public string Password { get; set; }

		public string InternalId { get; set; }
		public string Name { get; set; }

		[System.Xml.Serialization.XmlIgnore]
		public string IdAndName { get { return (Expired ? "[期限切れ] " : "") + this.Id + " (" + this.Name + ")"; } }

		[System.Xml.Serialization.XmlIgnore]
		public bool Expired { get { return !string.IsNullOrEmpty(this.ExpiryDateString) && this.ExpiryDateString.Equals("プレイ利用権がありません。"); } }

		public string ExpiryDateString { get; set; }

		public AttractionAccountData (){
			this.Id = null;
			this.Password = null;
			this.InternalId = null;
			this.Name = null;
			this.ExpiryDateString = null;
		}
	}
}
