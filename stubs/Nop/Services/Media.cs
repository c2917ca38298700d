// Stand-in for the shop host's picture service. Pictures are served by the host at
// images/thumbs/{id}_{size}.{extension}, as stored (no resizing).
using Nop.Core;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Media;
using Nop.Data;

namespace Nop.Services.Media;

public interface IPictureService
{
    Task<IList<Picture>> GetPicturesByProductIdAsync(int productId, int recordsToReturn = 0);
    Task<string> GetPictureUrlAsync(int pictureId, int targetSize = 0, bool showDefaultPicture = true, string? storeLocation = null);
    Task<PictureBinary> GetPictureBinaryByPictureIdAsync(int pictureId);
    Task<Picture> GetPictureByIdAsync(int pictureId);
    Task<(string Url, Picture Picture)> GetPictureUrlAsync(Picture picture, int targetSize = 0, bool showDefaultPicture = true, string? storeLocation = null);
    Task<Picture> InsertPictureAsync(byte[] pictureBinary, string mimeType, string seoFilename, string? altAttribute = null, string? titleAttribute = null,
        bool isNew = true, bool validateBinary = true);
    Task DeletePictureAsync(Picture picture);
}

public partial class PictureService : IPictureService
{
    private readonly IRepository<Picture> _pictureRepository;
    private readonly IRepository<PictureBinary> _pictureBinaryRepository;
    private readonly IRepository<ProductPicture> _productPictureRepository;
    private readonly IWebHelper _webHelper;

    public PictureService(IRepository<Picture> pictureRepository, IRepository<PictureBinary> pictureBinaryRepository,
        IRepository<ProductPicture> productPictureRepository, IWebHelper webHelper)
    {
        _pictureRepository = pictureRepository;
        _pictureBinaryRepository = pictureBinaryRepository;
        _productPictureRepository = productPictureRepository;
        _webHelper = webHelper;
    }

    public virtual Task<IList<Picture>> GetPicturesByProductIdAsync(int productId, int recordsToReturn = 0)
    {
        var ids = _productPictureRepository.Table.Where(pp => pp.ProductId == productId)
            .OrderBy(pp => pp.DisplayOrder).ThenBy(pp => pp.Id).Select(pp => pp.PictureId).ToList();
        if (recordsToReturn > 0)
            ids = ids.Take(recordsToReturn).ToList();
        var pictures = _pictureRepository.Table.Where(p => ids.Contains(p.Id)).ToList();
        return Task.FromResult<IList<Picture>>(ids.Select(id => pictures.First(p => p.Id == id)).ToList());
    }

    public virtual async Task<string> GetPictureUrlAsync(int pictureId, int targetSize = 0, bool showDefaultPicture = true, string? storeLocation = null)
    {
        var picture = await _pictureRepository.GetByIdAsync(pictureId);
        storeLocation ??= _webHelper.GetStoreLocation();
        if (picture == null)
            return showDefaultPicture ? $"{storeLocation}images/thumbs/default-image_{targetSize}.png" : string.Empty;
        // Unlike the host's service, which makes a resized thumb and names it with the picture's
        // SeoFilename (and with no size part when targetSize is 0), this stub only builds the URL:
        // picture 42 of type image/jpeg at size 300 gives
        // {storeLocation}images/thumbs/0000042_300.jpg, and at size 0 gives 0000042_0.jpg.
        var extension = picture.MimeType?.Split('/').Last() switch { "jpeg" => "jpg", null => "png", var other => other };
        return $"{storeLocation}images/thumbs/{picture.Id:0000000}_{targetSize}.{extension}";
    }

    public virtual Task<Picture> GetPictureByIdAsync(int pictureId) => _pictureRepository.GetByIdAsync(pictureId);

    public virtual async Task<(string Url, Picture Picture)> GetPictureUrlAsync(Picture picture, int targetSize = 0, bool showDefaultPicture = true, string? storeLocation = null) =>
        (await GetPictureUrlAsync(picture?.Id ?? 0, targetSize, showDefaultPicture, storeLocation), picture!);

    /// <summary>
    /// validateBinary is ignored here, unlike the host, where true makes the binary be checked and,
    /// if too large, resized before it is stored.
    /// </summary>
    public virtual async Task<Picture> InsertPictureAsync(byte[] pictureBinary, string mimeType, string seoFilename, string? altAttribute = null, string? titleAttribute = null,
        bool isNew = true, bool validateBinary = true)
    {
        var picture = new Picture { MimeType = mimeType, SeoFilename = seoFilename, AltAttribute = altAttribute!, TitleAttribute = titleAttribute!, IsNew = isNew };
        await _pictureRepository.InsertAsync(picture);
        await _pictureBinaryRepository.InsertAsync(new PictureBinary { PictureId = picture.Id, BinaryData = pictureBinary });
        return picture;
    }

    public virtual async Task DeletePictureAsync(Picture picture)
    {
        foreach (var binary in _pictureBinaryRepository.Table.Where(b => b.PictureId == picture.Id).ToList())
            await _pictureBinaryRepository.DeleteAsync(binary);
        await _pictureRepository.DeleteAsync(picture);
    }

    public virtual Task<PictureBinary> GetPictureBinaryByPictureIdAsync(int pictureId) =>
        Task.FromResult(_pictureBinaryRepository.Table.FirstOrDefault(b => b.PictureId == pictureId)!);
}

/// <summary>
/// Downloads of the host (files attached to e-mails among them).
/// </summary>
public interface IDownloadService
{
    Task<Download> GetDownloadByIdAsync(int downloadId);
}

public partial class DownloadService : IDownloadService
{
    private readonly IRepository<Download> _downloadRepository;

    public DownloadService(IRepository<Download> downloadRepository)
    {
        _downloadRepository = downloadRepository;
    }

    public virtual Task<Download> GetDownloadByIdAsync(int downloadId) => _downloadRepository.GetByIdAsync(downloadId);
}
