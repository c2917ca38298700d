/*
 * Manages a product's attachment files through one repository: it adds, changes, deletes and
 * reorders them, reads them, and builds a paged admin grid model. A save skips a file whose name
 * already exists for the same product. Given display order 0, a save places the file after the
 * product's highest order, which it gets from GetNewNextDisplayOrder. Every insert, update and
 * delete passes publishEvent true. Lookups by ID throw ArgumentException when nothing is found,
 * but SaveProductAttachmentAsync never throws: it returns 0 and writes the reason to the optional
 * log.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Fendalia.Plugin.Widgets.ProductAttachments.Domain;
using Fendalia.Plugin.Widgets.ProductAttachments.DTOs;
using Fendalia.Plugin.Widgets.ProductAttachments.Models;
using Nop.Core;
using Nop.Core.Domain.Media;
using Nop.Data;
using Nop.Services.Media;
using Nop.Web.Areas.Admin.Models.Catalog;
using Nop.Web.Framework.Factories;
using Nop.Web.Framework.Models.Extensions;

namespace Fendalia.Plugin.Widgets.ProductAttachments.Services;

public sealed class ProductAttachmentService
{
	private readonly IRepository<ProductAttachmentEntity> _productAttachmentRepository;

	public ProductAttachmentService(IRepository<ProductAttachmentEntity> productAttachmentRepository)
	{
		_productAttachmentRepository = productAttachmentRepository;
	}

	/// <summary>
	/// Returns the new attachment's ID, or 0 for both a skipped duplicate and any failure. A
	/// displayOrder of 0 means append, so with existing orders 1 and 4 the file gets 5; any other
	/// value is stored as given.
	/// </summary>
	public async Task<int> SaveProductAttachmentAsync(
		int productID,
		string ExternalID,
		string fileName,
		byte[] fileContent,
		string extension,
		int displayOrder = 0,
		string description = "",
		StringBuilder? log = null)
	{
		try
		{
			// Only 0 is rejected, so a negative product ID passes this check.
			if (productID == 0)
			{
				throw new ArgumentException("ProductID cannot be 0.", nameof(productID));
			}

			if (string.IsNullOrEmpty(fileName))
			{
				throw new ArgumentException("FileName cannot be null or empty.", nameof(fileName));
			}

			if (fileContent == null || fileContent.Length == 0)
			{
				throw new ArgumentException("FileContent cannot be null or empty.", nameof(fileContent));
			}

			if (string.IsNullOrEmpty(extension))
			{
				throw new ArgumentException("Extension cannot be null or empty.", nameof(extension));
			}
			// Check if a ProductAttachment with the same name exists
			var existingAttachment = await _productAttachmentRepository.Table
			    .FirstOrDefaultAsync(a => a.ProductID == productID && a.FileName == fileName);

			// The match uses product and file name only, so a file with a new ExternalID but a
			// reused name is still skipped.
			if (existingAttachment != null)
			{
			    log?.AppendLine($"Attachment with the same name '{fileName}' already exists for product ID {productID}. Save operation skipped.");
			    return 0; // return 0 to indicate that no new attachment was saved
			}

			// Map data to ProductAttachmentEntity
			var productAttachment = new ProductAttachmentEntity
			{
				ProductID = productID,
				ExternalID = ExternalID,
				FileName = fileName,
				BinaryData = fileContent,
				Extension = extension,
				DisplayOrder = displayOrder == 0 ? await GetNewNextDisplayOrder(productID): displayOrder,
				Description = description,
				CreatedDate = DateTime.UtcNow
			};

			// Insert the new product attachment
			await _productAttachmentRepository.InsertAsync(productAttachment, publishEvent: true);

			log?.AppendLine($"ProductAttachment successfully saved. ID: {productAttachment.Id}");

			// Return the ID of the newly created entity
			return productAttachment.Id;
		}
		catch (Exception ex)
		{
			// The ArgumentExceptions thrown by the checks above also land here, so the caller sees
			// them only as a log line and a 0 result.
			log?.AppendLine($"Failed to save ProductAttachment for product ID {productID}. Error: {ex.Message}");
			
			return 0;
		}
	}

	/// <summary>
	/// Unlike the save path, this checks names with IsNullOrWhiteSpace and throws on bad input. It
	/// also writes displayOrder as given, so 0 is stored as 0 rather than appended. ProductID,
	/// ExternalID and CreatedDate stay unchanged, and a new name is not checked against the
	/// product's other files.
	/// </summary>
	public async Task UpdateProductAttachmentAsync(
		int productAttachmentID,
		byte[] fileContent,
		string fileName,
		string extension,
		int displayOrder,
		string description)
	{
		if (fileContent == null || fileContent.Length == 0)
		{
			throw new ArgumentException("File content cannot be null or empty.", nameof(fileContent));
		}

		if (string.IsNullOrWhiteSpace(fileName))
		{
			throw new ArgumentException("File name cannot be null or empty.", nameof(fileName));
		}

		if (string.IsNullOrWhiteSpace(extension))
		{
			throw new ArgumentException("File extension cannot be null or empty.", nameof(extension));
		}

		// Retrieve the existing attachment
		var existingAttachment = await _productAttachmentRepository.GetByIdAsync(productAttachmentID);

		if (existingAttachment == null)
		{
			throw new ArgumentException($"ProductAttachment with ID {productAttachmentID} not found.");
		}

		// Update the attachment properties
		existingAttachment.BinaryData = fileContent;
		existingAttachment.FileName = fileName;
		existingAttachment.Extension = extension;
		existingAttachment.DisplayOrder = displayOrder;
		existingAttachment.Description = description;

		// Save the updated attachment
		await _productAttachmentRepository.UpdateAsync(existingAttachment, publishEvent: true);
	}

	/// <summary>
	/// An unknown ID throws ArgumentException rather than being ignored, so callers deleting an
	/// attachment twice must catch it.
	/// </summary>
	public async Task DeleteProductAttachmentAsync(int productAttachmentID)
	{
		// Retrieve the existing attachment by ID
		var existingAttachment = await _productAttachmentRepository.GetByIdAsync(productAttachmentID);

		if (existingAttachment == null)
		{
			throw new ArgumentException($"ProductAttachment with ID {productAttachmentID} not found.");
		}

		// Delete the attachment
		await _productAttachmentRepository.DeleteAsync(existingAttachment, publishEvent: true);
	}

	/// <summary>
	/// Inserts the entity exactly as passed, without the validation, duplicate-name skip or display
	/// order defaulting that SaveProductAttachmentAsync applies.
	/// </summary>
	public async Task InsertProductAttachmentAsync(ProductAttachmentEntity productAttachment)
	{
		// Insert the new product attachment
		await _productAttachmentRepository.InsertAsync(productAttachment, publishEvent: true);
	}


	/// <summary>
	/// Builds the admin grid rows for searchModel.ProductId, copying every field of each entity on
	/// the current page, binary data included, into a ProductAttachmentModel.
	/// </summary>
	public async Task<ProductAttachmentListModel> GetAllProductAttachmentsByProductIdAsync(ProductPictureSearchModel searchModel)
	{
		var productAttachmentsList = await _productAttachmentRepository.Table.Where(pa => pa.ProductID == searchModel.ProductId).ToListAsync();
		
		// ToList loads all of the product's rows before ToPagedList cuts out the page that
		// searchModel asks for, so paging happens in memory.
		var productAttachments = _productAttachmentRepository.Table
			.Where(pa => pa.ProductID == searchModel.ProductId)
			.ToList()
			.ToPagedList(searchModel);

		// The factory maps only the entities on the current page; PrepareToGridAsync receives the
		// paged list alongside it for the grid's paging data.
		return await new ProductAttachmentListModel().PrepareToGridAsync(searchModel,	productAttachments,() =>
		{
			var models = new List<ProductAttachmentModel>();
			foreach (var attachment in productAttachments)
			{
				var model = new ProductAttachmentModel
				{
					Id = attachment.Id,
					ProductID = attachment.ProductID,
					ExternalID = attachment.ExternalID,
					FileName = attachment.FileName,
					BinaryData = attachment.BinaryData,
					DisplayOrder = attachment.DisplayOrder,
					Description = attachment.Description,
					Extension = attachment.Extension,
					CreatedDate = attachment.CreatedDate
				};
				models.Add(model);
			}
			return models.ToAsyncEnumerable();
		});
	}
	
	public async Task<ProductAttachmentEntity> GetProductAttachmentByIdAsync(int productAttachmentID)
	{
		var attachment = await _productAttachmentRepository.GetByIdAsync(productAttachmentID);

		// Throws instead of returning null, so callers never need a null check on the result.
		return attachment == null ? throw new ArgumentException($"ProductAttachment with ID {productAttachmentID} not found.") : attachment;
	}

	/// <summary>
	/// Searches across all products and returns the first attachment whose ExternalID equals the
	/// given value, or null if none does; blank input throws.
	/// </summary>
	public async Task<ProductAttachmentEntity?> GetByExternalErpIdAsync(string ExternalID)
	{
		if (string.IsNullOrWhiteSpace(ExternalID))
		{
			throw new ArgumentException("ExternalID cannot be null or empty.", nameof(ExternalID));
		}

		// Query the repository for an attachment with the given ExternalID
		var existingAttachment = await _productAttachmentRepository.Table
			.FirstOrDefaultAsync(pa => pa.ExternalID != null && pa.ExternalID == ExternalID);

		return existingAttachment;
	}

	/// <summary>
	/// Only attachments of this product whose Id is a key in newDisplayOrders change; keys for
	/// other attachments are ignored. For example, {7: 2} with attachments 7 and 9 sets 7 to 2 and
	/// leaves 9 as it is, yet both are passed to UpdateAsync. Values are not checked for clashes.
	/// </summary>
	public async Task UpdateProductAttachmentDisplayOrderAsync(int productID, Dictionary<int, int> newDisplayOrders)
	{
		// Retrieve the existing product attachments for the given product ID
		var attachments = await _productAttachmentRepository.Table
			.Where(pa => pa.ProductID == productID)
			.ToListAsync();

		// Update the display order for each attachment
		foreach (var attachment in attachments)
		{
			if (newDisplayOrders.TryGetValue(attachment.Id, out var newDisplayOrder))
			{
				attachment.DisplayOrder = newDisplayOrder;
			}
		}

		// Save the updated attachments
		await _productAttachmentRepository.UpdateAsync(attachments, publishEvent: true);
	}
	/// <summary>
	/// Loads the whole entity by ID and returns only its bytes; an unknown ID throws
	/// ArgumentException.
	/// </summary>
	public async Task<byte[]> GetProductAttachmentBinaryDataAsync(int productAttachmentID)
	{
		// Retrieve the existing attachment by ID
		var attachment = await _productAttachmentRepository.GetByIdAsync(productAttachmentID);
		
		if (attachment == null)
		{
			throw new ArgumentException($"ProductAttachment with ID {productAttachmentID} not found.");
		}
		
		// Return the binary data of the attachment file
		return attachment.BinaryData;
	}
	
	/// <summary>
	/// Retrieves the next display order (maximum display order plus one) of product attachments for a given product ID asynchronously.
	/// </summary>
	/// <param name="productID">The ID of the product.</param>
	/// <returns>The maximum display order plus one.</returns>
	public async Task<int> GetNewNextDisplayOrder(int productID)
	{
		// Retrieve the existing product attachments for the given product ID
		var attachments = await GetProductAttachmentsByProductIdAsync(productID);

		// Extract the DisplayOrder values from the attachments
		var displayOrders = attachments.Select(pa => pa.DisplayOrder);

		// Find the maximum value of the DisplayOrder
		var maxDisplayOrder = displayOrders.DefaultIfEmpty(0).Max();

		// With no attachments DefaultIfEmpty makes the maximum 0, so the first file gets 1;
		// existing orders 2 and 5 give 6.
		return maxDisplayOrder + 1;
	}
	/// <summary>
	/// Loads every attachment of the product, binary data included, with no ordering applied.
	/// </summary>
	public async Task<IList<ProductAttachmentEntity>> GetProductAttachmentsByProductIdAsync(int productID)
	{
	    // Retrieve the existing product attachments for the given product ID
	    var attachments = await _productAttachmentRepository.Table
		    .Where(pa => pa.ProductID == productID)
		    .ToListAsync();

	    return attachments;
	}
	
	/// <summary>
	/// Keeps only documents whose extension, after trimming and lowercasing, is in a fixed set of
	/// document and text types. The filter is lazy and runs each time the result is enumerated.
	/// </summary>
	public IEnumerable<ProductDocumentDTO> FilterAttachmentsByExtension(IEnumerable<ProductDocumentDTO> attachments)
	{
		var allowedExtensions = new HashSet<string> { ".pdf", ".doc", ".docx", ".xls", ".xlsx", ".ppt", ".pptx", ".txt", ".rtf", ".odt", ".ods", ".odp" };

		return attachments.Where(doc =>
		{
			// A blank FileExtension falls back to the file name, so "Manual.PDF" gives ".PDF",
			// which becomes ".pdf" below. Every entry in the set has a leading dot, so an
			// extension stored as "pdf" does not match.
			var extension = string.IsNullOrWhiteSpace(doc.FileExtension) ? Path.GetExtension(doc.FileName) : doc.FileExtension;
			
			extension = extension?.Trim().ToLower();
			
			// Documents with neither an extension nor a suffix in the file name are dropped here.
			return !string.IsNullOrWhiteSpace(extension) && allowedExtensions.Contains(extension);
		});
	}
}
