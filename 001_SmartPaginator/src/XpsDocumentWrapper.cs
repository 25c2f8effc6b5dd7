/*
 * Serializes a paginator's pages into an XPS package on a stream, either memory or a new file, and
 * exposes the result as a fixed document sequence and its paginator. All the work happens in the
 * constructor: it opens a package over the stream, registers it in PackageStore under a unique
 * pack URI, wraps it in an XpsDocument and writes the pages. The package stays registered and the
 * stream stays open until Dispose releases them.
 */
using System;
using System.Windows.Documents;
using System.Windows.Xps.Packaging;
using System.Windows.Xps.Serialization;
using System.IO;
using System.IO.Packaging;
using System.Windows.Xps;

namespace SmartPaginator
{
    public class XpsDocumentWrapper : IDisposable, IDocumentPaginatorSource
    {
        private bool isDisposed;
        private Stream stream;
        private Package package;
        private XpsDocument innerDocument;
        private Uri packageUri;
                
        public XpsDocumentWrapper(DocumentPaginator paginator, Stream stream)
        {
            Stream = stream;                

            Package = Package.Open(Stream, FileMode.Create, FileAccess.ReadWrite);
            // The GUID gives each wrapper its own URI, so several wrappers can be registered in
            // PackageStore at once; the XpsDocument is created with the same URI string.
            string packageUriString = String.Format("pack://XpsDocumentWrapper.{0}.xps", Guid.NewGuid().ToString());
            packageUri = new Uri(packageUriString);
            PackageStore.AddPackage(packageUri, Package);
            InnerDocument = new XpsDocument(Package, CompressionOption.SuperFast, packageUriString);
            XpsSerializationManager serializationManager = new XpsSerializationManager(new XpsPackagingPolicy(InnerDocument), false);
            serializationManager.SaveAsXaml(paginator);
            // Commit finishes the serialization inside the constructor, before any caller reads
            // the document.
            serializationManager.Commit();
        }

        public XpsDocumentWrapper(DocumentPaginator paginator)
            : this(paginator, new MemoryStream())
        {
        }

        /// <summary>
        /// CreateNew makes File.Open throw if the file already exists.
        /// </summary>
        public XpsDocumentWrapper(DocumentPaginator paginator, string path)
            : this(paginator, File.Open(path, FileMode.CreateNew))
        {
        }

        protected Stream Stream
        {
            get { return stream; }
            private set { stream = value; }
        }

        protected Package Package
        {
            get { return package; }
            private set { package = value; }
        }

        protected XpsDocument InnerDocument
        {
            get { return innerDocument; }
            private set { innerDocument = value; }
        }

        public FixedDocumentSequence FixedDocumentSequence
        {
            get { return InnerDocument == null ? null : InnerDocument.GetFixedDocumentSequence(); }
        }

        public DocumentPaginator DocumentPaginator
        {
            // Goes through FixedDocumentSequence, so each read fetches the sequence from the
            // document again.
            get { return InnerDocument == null ? null : FixedDocumentSequence.DocumentPaginator; }
        }

        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Closes the document before the package, and the package before the stream, and takes
        /// the package out of the PackageStore. Runs only once, and only when called from Dispose.
        /// </summary>
        protected virtual void Dispose(bool isDisposing)
        {
            if (!isDisposed && isDisposing)
            {
                // Close underlying xps document
                InnerDocument.Close();
                PackageStore.RemovePackage(packageUri);
                Package.Close();
                Package = null;

                // Release underlying stream
                Stream.Dispose();
                Stream = null;

                // Remember that we are disposed.
                isDisposed = true;
            }
        }
    }
}
