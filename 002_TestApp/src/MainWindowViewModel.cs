/*
 * Lists the files of the sample folder, loads the chosen one as a XAML flow document and paginates
 * it two ways for comparison: with the document's own paginator and with a SmartDocumentPaginator
 * given the same page size. Setting SelectedDocumentName sets off a chain: it loads the document
 * into SelectedDocument, whose setter calls Repaginate, which publishes both results as fixed
 * document sequences. Each setter raises its change notification and runs its follow-up step only
 * when the value actually changes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Markup;
using System.Windows.Media;
using System.Xml;
using SmartPaginator;

namespace TestApp
{
   public class MainWindowViewModel : INotifyPropertyChanged
   {
      #region Properties
      /// <summary>
      /// Every file in this folder is treated as a XAML flow document, keyed by its file name. The
      /// build copies the sample documents into it, beside the executable.
      /// </summary>
      protected static readonly String FOLDER = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SampleDocuments");

      /// <summary>
      /// Kept after each pagination so its PageSize can be copied into the custom paginator.
      /// </summary>
      public DocumentPaginator SystemPaginator { get; private set; }
      public SmartDocumentPaginator CustomPaginator { get; private set; }

      private String _SelectedDocumentName;
      /// <summary>
      /// Maps each file name to a document; every value is added as null, so selecting a name
      /// always loads the file from disk.
      /// </summary>
      public Dictionary<String, FlowDocument> SampleDocuments { get; private set; }
      public String SelectedDocumentName
      {
         get
         {
            return _SelectedDocumentName;
         }
         set
         {
            if (_SelectedDocumentName != value)
            {
               _SelectedDocumentName = value;
               RaisePropertyChanged("SelectedDocumentName");

               UpdateSelectedDocument();
            }
         }
      }
      public FlowDocument SelectedDocument
      {
         get
         {
            return _SelectedDocument;
         }
         private set
         {
            if (_SelectedDocument != value)
            {
               _SelectedDocument = value;
               RaisePropertyChanged("SelectedDocument");

               Repaginate();
            }
         }
      }
      private FlowDocument _SelectedDocument;

      public IDocumentPaginatorSource SystemPaginatedDocument
      {
         get
         {
            return _SystemPaginatedDocument;
         }
         private set
         {
            if (_SystemPaginatedDocument != value)
            {
               _SystemPaginatedDocument = value;
               RaisePropertyChanged("SystemPaginatedDocument");
            }
         }
      }
      private IDocumentPaginatorSource _SystemPaginatedDocument;

      public IDocumentPaginatorSource CustomPaginatedDocument
      {
         get
         {
            return _CustomPaginatedDocument;
         }
         private set
         {
            if (_CustomPaginatedDocument != value)
            {
               _CustomPaginatedDocument = value;
               RaisePropertyChanged("CustomPaginatedDocument");
            }
         }
      }
      private IDocumentPaginatorSource _CustomPaginatedDocument;
      #endregion

      #region Constructor
      /// <summary>
      /// Scanning happens during construction, so the first file is already selected and paginated
      /// before MainWindow loads its markup.
      /// </summary>
      public MainWindowViewModel()
      {
         RefreshDocuments();
      }
      #endregion

      #region Methods
      #region Document management
      public void RefreshDocuments()
      {
         // A missing folder leaves this empty and the selection unchanged.
         SampleDocuments = new Dictionary<String, FlowDocument>();

         DirectoryInfo info = new DirectoryInfo(FOLDER);
         if (info.Exists == false)
         {
            MessageBox.Show(String.Format("The folder '{0}' could not be found.", FOLDER));
         }
         else
         {
            foreach (FileInfo file in info.EnumerateFiles())
            {
               SampleDocuments.Add(file.Name, null);
            }

            RaisePropertyChanged("SampleDocuments");

            // Picks whichever file was enumerated first; for an empty folder the key is null,
            // which on first load equals the unset field, so nothing further runs.
            SelectedDocumentName = SampleDocuments.FirstOrDefault().Key;
         }
      }

      private void UpdateSelectedDocument()
      {
         // Indexing throws KeyNotFoundException for a name not in the dictionary, so selected
         // names should come from SampleDocuments.
         FlowDocument result = SampleDocuments[SelectedDocumentName];
         if (result == null)
         {
            result = LoadDocument(SelectedDocumentName);
         }
         SelectedDocument = result;
      }

      private FlowDocument LoadDocument(String documentName)
      {
         String path = String.Format(@"{0}\{1}", FOLDER, documentName);
         using (FileStream stream = File.OpenRead(path))
         using (XmlReader reader = XmlReader.Create(stream))
         {
            // The "as" cast yields null when the XAML root is another type, and Repaginate reports
            // that case.
            return XamlReader.Load(reader) as FlowDocument;
         }
      }
      #endregion

      #region Pagination
      private void Repaginate()
      {
         // A file whose root is not a FlowDocument leaves both viewers empty.
         if (SelectedDocument == null)
         {
            MessageBox.Show(String.Format("The file '{0}' is not a flow document.", SelectedDocumentName));
            // Chained assignment clears both viewers so neither keeps showing the previous
            // document.
            SystemPaginatedDocument = CustomPaginatedDocument = null;
            return;
         }

         // Build a paginator
         SystemPaginator = ((IDocumentPaginatorSource)SelectedDocument).DocumentPaginator;
         SystemPaginatedDocument = DocumentPaginatorExtensions.Paginate(SystemPaginator).FixedDocumentSequence;

         TraverseStructure(SystemPaginator.GetPage(0).Visual);

         CustomPaginator = new SmartDocumentPaginator(SelectedDocument);
         // Copied from the system paginator so both views lay out on identical page dimensions and
         // can be compared page for page.
         CustomPaginator.PageSize = SystemPaginator.PageSize;
         CustomPaginatedDocument = DocumentPaginatorExtensions.Paginate(CustomPaginator).FixedDocumentSequence;
      }

      /// <summary>
      /// Depth-first recursion over the visual tree; children that are not Visual, such as 3-D
      /// visuals, are skipped together with their subtrees.
      /// </summary>
      private void TraverseStructure(Visual visual)
      {
         Int32 count = VisualTreeHelper.GetChildrenCount(visual);

         for(Int32 i = 0; i < count; i++)
         {
            Visual nested = VisualTreeHelper.GetChild(visual, i) as Visual;
            if (nested != null) TraverseStructure(nested);
         }
      }
      #endregion

      #region PropertyChanged
      protected void RaisePropertyChanged(String propertyName)
      {
         // Raising with no subscribers, as during construction, does nothing.
         if (_PropertyChanged != null) _PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
      }
      private PropertyChangedEventHandler _PropertyChanged;
      /// <summary>
      /// Handlers are stored in the private delegate that RaisePropertyChanged invokes.
      /// </summary>
      public event PropertyChangedEventHandler PropertyChanged
      {
         add { _PropertyChanged += value; }
         remove { _PropertyChanged -= value; }
      }
      #endregion
      #endregion
   }
}
