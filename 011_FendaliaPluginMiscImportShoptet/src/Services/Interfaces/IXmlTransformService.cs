/*
 * Transforms an XML string using the XSLT file at a given path.
 */
namespace Fendalia.Plugin.Misc.ImportShoptet.Services.Interfaces;

public interface IXmlTransformService
{
    string TransformXml(string inputXml, string xsltPath);
}
