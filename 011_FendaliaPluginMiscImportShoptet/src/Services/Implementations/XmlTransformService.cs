/*
 * Applies an XSLT stylesheet from disk to an XML string and returns the result as a string, using
 * the stylesheet's own output settings. Any failure while loading, reading or transforming is
 * logged, then rethrown as an InvalidOperationException wrapping the original error.
 */
using Fendalia.Plugin.Misc.ImportShoptet.Services.Interfaces;
using Nop.Services.Logging;
using System;
using System.IO;
using System.Xml;
using System.Xml.Xsl;

namespace Fendalia.Plugin.Misc.ImportShoptet.Services.Implementations;

    public class XmlTransformService(ILogger logger) : IXmlTransformService
    {
        public string TransformXml(string inputXml, string xsltPath)
        {
            try
            {
                var xslt = new XslCompiledTransform();
                // The stylesheet is loaded and compiled on every call; nothing is cached between
                // imports.
                xslt.Load(xsltPath);

                using var stringReader = new StringReader(inputXml);
                using var xmlReader = XmlReader.Create(stringReader);
                using var stringWriter = new StringWriter();
                using var xmlWriter = XmlWriter.Create(stringWriter, xslt.OutputSettings);
                xslt.Transform(xmlReader, xmlWriter);
                return stringWriter.ToString();
            }
            catch (Exception ex)
            {
                // The logging call is waited on synchronously because this method is not async.
                logger?.ErrorAsync($"Chyba při transformaci XML pomocí {xsltPath}", ex).Wait();
                throw new InvalidOperationException($"Nepodařilo se transformovat XML pomocí XSLT '{xsltPath}'", ex);
            }
        }
    }
