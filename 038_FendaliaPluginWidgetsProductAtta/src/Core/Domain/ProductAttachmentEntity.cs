using Nop.Core;
using Nop.Core.Domain.Catalog;
using System;
using System.Net.Sockets;

namespace Fendalia.Plugin.Widgets.ProductAttachments.Core.Domain;

/// <summary>
/// Entity representing a product attachment stored in the database
/// Contains metadata about the attachment including file information, ordering, and relationships
/// </summary>
public class ProductAttachmentEntity : BaseEntity {
	/// <summary>
	/// Gets or sets the identifier of the product this attachment belongs to
	/// </summary>
	public int ProductID { get; set; }

	/// <summary>
	/// Gets or sets the external identifier for synchronization purposes
	/// </summary>
	public string ExternalID { get; set; }

	/// <summary>
	/// Gets or sets the name of the attachment file
	/// </summary>
	public string FileName { get; set; }

	/// <summary>
	/// Гибридное хранение в БД или внешнем хранилище
	/// </summary>
	public byte[] BinaryData { get; set; }

	/// <summary>
	/// Gets or sets the display order for sorting attachments in the UI
	/// </summary>
	public int DisplayOrder { get; set; }

	/// <summary>
	/// Gets or sets the description or title of the attachment
	/// </summary>
	public string Description { get; set; }

	/// <summary>
	/// Gets or sets the file extension of the attachment
	/// </summary>
	public string Extension { get; set; }

	/// <summary>
	/// Gets or sets the date when the attachment was created
	/// </summary>
	public DateTime CreatedDate { get; set; }

    /// <summary>
    /// Gets or sets the ObjectKey of the stored AWS or Minio object
    /// </summary>
    public string StorageObjectKey { get; set; }
}
