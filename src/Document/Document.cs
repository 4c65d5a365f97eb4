using System;
using System.Runtime.Serialization;

namespace FendaVia.Influx
{
	/// <summary>
	/// Document class
	/// </summary>
	[DataContract(Namespace = Consts.DataContractNamespace)]
	public class Document : DocumentInfo
	{
		/// <summary>
		///   Binary content of the document
		/// </summary>
		[DataMember]
		public byte[] DocumentContent { get; set; }
	}

	/// <summary>
	/// Document base class
	/// </summary>
	[DataContract(Namespace = Consts.DataContractNamespace)]
	public class DocumentInfo
	{
		/// <summary>
		///   Id of the document
		/// </summary>
		[DataMember]
		public Guid Id { get; set; }

		/// <summary>
		///   File name of the document
		/// </summary>
		[DataMember]
		public string FileName { get; set; }

		/// <summary>
		///   ID of the document owner
		/// </summary>
		[DataMember]
		public Guid? ObjectId { get; set; }

		/// <summary>
		///   Mime type of the document
		/// </summary>
		[DataMember]
		public string MimeType { get; set; }

		/// <summary>
		///   Description of the document
		/// </summary>
		[DataMember]
		public string Description { get; set; }
	}
}
