/*
 * Turns XML documentation topics into HTML fragments and image lists for SOAP callers; the topics
 * are read from files below a per-language folder or passed in as strings. Each HTML method
 * follows the same path: load each topic, rewrite image xlink:href attributes into src paths under
 * the illustration path with a screen or print extension, and rewrite hlink xlink:href into href.
 * It then inserts generated title elements, may build a table of contents over a combined book
 * element, runs wings.xsl or wingsprint.xsl, and patches placeholders in the resulting text. The
 * property setters supply the paths, language, file name, title and translation table, and must be
 * set before any method runs; GetHtmlPrintFile also changes mTitleString, and later calls read it.
 * Every method that opens a file first passes the path through CheckPathInFolder, and load or
 * transform failures are rethrown as ASoapException with code 500.
 */
using System;
using System.IO;
using System.Collections;
using System.Runtime.InteropServices;
using System.Xml;
using System.Xml.Xsl;
using System.Xml.XPath;
using System.Web.Services;
using MultiBase;

namespace MultiServer
{
  /// <summary>
  /// Description of the API
  /// </summary>
  /// 
	[ComVisible(false)]
  public class DOXDocHtml
	{
    /// <summary>
    /// Topic file name, relative to the language folder, used by GetHtmlBlurb(bool) and
    /// GetImages().
    /// </summary>
    private string mFileName;
    /// <summary>
    /// Language folder name; CheckPathInFolder rejects values with invalid file-name characters or
    /// made only of dots, and GetHtmlPrintFile also uses it for the pdf folder and the pdf file
    /// suffix.
    /// </summary>
    private string mLanguage;
    /// <summary>
    /// Root below which GetHtmlBlurb and GetHtmlPrintFile look for the Doc or doc folder of the
    /// language.
    /// </summary>
    private string mLocalDataPath;
    /// <summary>
    /// Root used by GetImages to find topic files, and by GetHtmlPrintFile, with the language, to
    /// build the pdf link base.
    /// </summary>
    private string mDataPath;
    /// <summary>
    /// Prefix put before every image reference, stylesheet name and CSS name by plain
    /// concatenation, e.g. 'ill/' + 'wings.xsl' gives 'ill/wings.xsl'.
    /// </summary>
    private string mIllustrationPath;
    /// <summary>
    /// Text of the generated objectTitle element and the replacement for #NavTitle#; null or empty
    /// suppresses the objectTitle element.
    /// </summary>
    private string mTitleString;
    /// <summary>
    /// Extension appended to image references for screen output and in every GetImages result.
    /// </summary>
    private string screenImageFormat = "jpg";
    /// <summary>
    /// Extension appended to image references when forPrint is true, and always in
    /// GetHtmlPrintFile.
    /// </summary>
    private string printImageFormat = "cgm";
    /// <summary>
    /// Maps an element name, or a procedure's type attribute, to the text of the generated
    /// elementTitle; names without an entry get an empty title.
    /// </summary>
    private SortedList mMimerTranslations = new SortedList();

    public DOXDocHtml()
    {
    }

    /// <summary>
    /// Write-only inputs that must be set before calling the methods; the setters only store the
    /// value, and the only check later is the language test in CheckPathInFolder.
    /// </summary>
    public string fileName
    { set { mFileName = value; } }

    public string lang
    { set { mLanguage = value; } }

    public string localDataPath
    { set { mLocalDataPath = value; } }

    public string dataPath
    { set { mDataPath = value; } }

    public string illustrationPath
    { set { mIllustrationPath = value; } }

    public string titleString
    { 
      get { return mTitleString; }
      set { mTitleString = value; }
    }

    /// <summary>
    /// Replaces the whole translation table; with the default empty list every generated
    /// elementTitle is empty.
    /// </summary>
    public SortedList mimerTranslations
    { set { mMimerTranslations = value ; } }

    /// <summary>
    /// Renders the single topic named by fileName as HTML wrapped in an HtmlFile element; forPrint
    /// selects the print image extension, wingsprint.xsl and wings_p.css instead of the screen
    /// ones. Unlike the list overloads it adds no elementTitle and no table of contents, only the
    /// objectTitle from titleString.
    /// </summary>
    public string GetHtmlBlurb(bool forPrint)

    {

      string htmlString;

      string ilpath = mLocalDataPath;
      // Makes sure mLocalDataPath ends with the platform separator; a null mLocalDataPath fails
      // here with a NullReferenceException.
      if ( !ilpath.EndsWith (Path.DirectorySeparatorChar.ToString()) )
      {
		    ilpath = ilpath + Path.DirectorySeparatorChar;
      }
      // Example: localDataPath 'data' and language 'en' give 'data/Doc/en/' on a platform whose
      // separator is '/'.
      ilpath = Path.Combine(ilpath, "Doc", mLanguage) + Path.DirectorySeparatorChar;
      
      string webpath = mDataPath + mLanguage + "/pdf/";

      string filename = ilpath + mFileName;
      // Rejects a language or file name that resolves outside ilpath, e.g. fileName '../de/x.xml',
      // before the file is opened.
      CheckPathInFolder(ilpath, filename);

      // lets load the XML file and patch the image links
      NameTable nt = new NameTable();
      // The manager shares the reader's NameTable and maps the xlink prefix, so the XPath queries
      // below can name xlink:href.
      XmlNamespaceManager xnameSpace = new XmlNamespaceManager(nt);
      xnameSpace.AddNamespace("xlink", "http://www.w3.org/1999/xlink");
      xnameSpace.AddNamespace("dctm", "http://www.documentum.com");

      XmlTextReader sourceReader = new XmlTextReader(filename, nt);

      XmlDocument xmlDoc = new XmlDocument();
      try
      {
        xmlDoc.Load(sourceReader);
      }
      catch (System.Exception e)
      {
        // Closes the file before wrapping the load failure, because the normal Close further down
        // is skipped when this throws.
        sourceReader.Close();
        throw new ASoapException(this, 500, "Not loaded: " + filename, e);
      }

      // first patch the image links
      XmlNodeList nodes = xmlDoc.SelectNodes("//image[@xlink:href]", xnameSpace);
      // Each image's xlink:href is replaced by a src attribute: e.g. href 'P123' with illustration
      // path 'ill/' becomes src 'ill/P123.jpg' for screen or 'ill/P123.cgm' for print.
      foreach (XmlNode n in nodes)
      {
        string searchName = "xlink:href";
        XmlAttributeCollection attributes = n.Attributes;
        // The attribute is looked up by its qualified name, so it matches only when the topic
        // literally uses the prefix xlink.
        XmlNode attr = attributes.GetNamedItem(searchName);
        string fileString = attr.Value;
        attributes.RemoveNamedItem(searchName);

        // create a new attribute and set it
        XmlAttribute newAttr = xmlDoc.CreateAttribute("src");
        newAttr.Value = mIllustrationPath + fileString + "." + (forPrint ? printImageFormat : screenImageFormat);
        attributes.SetNamedItem(newAttr);
      }

      // then patch the link tags
      nodes = xmlDoc.SelectNodes("//hlink[@xlink:href]", xnameSpace);
      // Hyperlinks keep their target unchanged; only the attribute is renamed from xlink:href to a
      // plain href.
      foreach (XmlNode n in nodes)
      {
        string searchName = "xlink:href";
        XmlAttributeCollection attributes = n.Attributes;
        XmlNode attr = attributes.GetNamedItem(searchName);
        string fileString = attr.Value;
        attributes.RemoveNamedItem(searchName);

        // create a new attribute and set it
        XmlAttribute newAttr = xmlDoc.CreateAttribute("href");
        newAttr.Value = fileString;
        attributes.SetNamedItem(newAttr);
      }

      sourceReader.Close();

      // Extract the head and title 
      XmlNode rootNode = xmlDoc.DocumentElement;

      // create a title node
      CreateBTITitle(rootNode, xmlDoc , true);

      // load the rule
      XmlNodeReader nodeReader = new XmlNodeReader(rootNode);
      // The objectTitle is already inserted as the root's first child at this point; the
      // XPathDocument is built from the patched tree in memory, not from the file.
      XPathDocument docReader = new XPathDocument(nodeReader);
      XPathNavigator rootNav = docReader.CreateNavigator();

      string rulefileName;
      if (forPrint )
      {
        // Stylesheets are read from the illustration path, wingsprint.xsl for print and wings.xsl
        // for screen.
        rulefileName = mIllustrationPath + @"wingsprint.xsl";
      }
      else
      {
        rulefileName = mIllustrationPath + @"wings.xsl";
      }
      XslTransform ruleTransform = new XslTransform();
      try
      {
        ruleTransform.Load(rulefileName);
      }
      catch ( System.Exception e )
      {
        throw new ASoapException(this, 500, "Not loaded: " + rulefileName, e);
      }

      // do the transform
      StringWriter docWriter = new StringWriter();
      // Because the transform writes to a StringWriter, any XML declaration it emits names utf-16,
      // which CorrectLanguage later relabels.
      ruleTransform.Transform(rootNav, null, docWriter, null);

      htmlString = docWriter.ToString();

      // fix the CSS reference
      string cssname = "";
      if ( forPrint )
      {
        cssname = "wings_p.css";
      }
      else
      {
        cssname = "wings_s.css";
      }
      string rewriteString = mIllustrationPath + cssname ;
      // String.Replace changes every occurrence of style.css in the output; e.g. with illustration
      // path 'ill/' it becomes 'ill/wings_s.css' on screen or 'ill/wings_p.css' in print.
      htmlString = htmlString.Replace("style.css", rewriteString);

      // correct the path to the bitmaps
      string imageString = mIllustrationPath;
      // Every occurrence of the token picdir, wherever it appears in the HTML, becomes the
      // illustration path.
      htmlString = htmlString.Replace("picdir", imageString);

      // fix the title from the method
      htmlString = htmlString.Replace("#NavTitle#", titleString);

      // #NavTitle# has just been replaced by titleString; a null title removes the placeholder,
      // since String.Replace with a null replacement deletes each match.
      this.CorrectLanguage(ref htmlString);

      // The HTML is inserted as text between the wrapper tags; the wrapper is not built as an XML
      // node.
      return "<HtmlFile>"+ htmlString + "</HtmlFile>";
    }

    /// <summary>
    /// Renders several topic files, given as names relative to the language folder, into one HTML
    /// document. Each topic gets an elementTitle and is copied under a new book root, and the book
    /// gets a table of contents and an objectTitle before the transform.
    /// </summary>
    public string GetHtmlBlurb(ArrayList filenameList, bool forPrint)
    {
        XmlDocument topicBook;
        string htmlString;

		    string ilpath = mLocalDataPath;
		    if ( !ilpath.EndsWith ("\\") )
		    {
			    ilpath = ilpath + "\\";
		    }
		    // Built with literal backslashes, e.g. 'data' and 'en' give 'data\doc\en\'.
		    ilpath = ilpath + "doc\\" + mLanguage + "\\";

        string webpath = mDataPath + mLanguage + "/pdf/";

        // Create XML document, but do no load
        topicBook = new XmlDocument();

        //Insert a explicit root element for the XML book in which the book elements for each content element are inserted as children
        XmlNode bookNode = topicBook.CreateNode(XmlNodeType.Element, "book", "");
        // The book element is the document's only top-level node; PostProcessToc relies on this
        // when it takes xmlDoc.FirstChild as the place for the toc.
        topicBook.AppendChild(bookNode);

        // Create a XmlNamespaceManager for the document with xlink namespace
        NameTable nt = new NameTable();
        // One NameTable and namespace manager serve every file's reader and queries.
        XmlNamespaceManager xnameSpace = new XmlNamespaceManager(nt);
        xnameSpace.AddNamespace("xlink", "http://www.w3.org/1999/xlink");
        xnameSpace.AddNamespace("dctm", "http://www.documentum.com");

        for (int index = 0; index < filenameList.ToArray().Length; index++)
        {
            string filename = filenameList[index].ToString();

            // lets load the XML file and patch the image links
            CheckPathInFolder(ilpath, ilpath + filename);
            XmlTextReader sourceReader = new XmlTextReader(ilpath + filename, nt);
            XmlDocument xmlDoc = new XmlDocument();
            try
            {
                xmlDoc.Load(sourceReader);
            }
            catch (System.Exception e)
            {
                sourceReader.Close();
                throw new ASoapException(this, 500, "Not loaded: " + ilpath + filename, e);
            }

            // first patch the image links
            XmlNodeList nodes = xmlDoc.SelectNodes("//image[@xlink:href]", xnameSpace);
            // Same image rewrite as in the single-topic overload, with forPrint choosing cgm or
            // jpg.
            foreach (XmlNode n in nodes)
            {
                string searchName = "xlink:href";
                XmlAttributeCollection attributes = n.Attributes;
                XmlNode attr = attributes.GetNamedItem(searchName);
                string fileString = attr.Value;
                attributes.RemoveNamedItem(searchName);

                // create a new attribute and set it
                XmlAttribute newAttr = xmlDoc.CreateAttribute("src");
                newAttr.Value = mIllustrationPath + fileString + "." + (forPrint ? printImageFormat : screenImageFormat);
                attributes.SetNamedItem(newAttr);
            }

            // then patch the link tags
            nodes = xmlDoc.SelectNodes("//hlink[@xlink:href]", xnameSpace);
            foreach (XmlNode n in nodes)
            {
                string searchName = "xlink:href";
                XmlAttributeCollection attributes = n.Attributes;
                XmlNode attr = attributes.GetNamedItem(searchName);
                string fileString = attr.Value;
                attributes.RemoveNamedItem(searchName);

                // create a new attribute and set it
                XmlAttribute newAttr = xmlDoc.CreateAttribute("href");
                newAttr.Value = fileString;
                attributes.SetNamedItem(newAttr);
            }

            sourceReader.Close();

            XmlNode rootNode = xmlDoc.DocumentElement;

            // Must run before PostProcessToc, because it inserts the elementTitle, carrying the
            // documentum-object-id, that the toc builder searches for.
            CreateTitleNode (rootNode, xmlDoc);

            XmlNode nodeToAppend;
            // ImportNode makes a deep copy owned by topicBook; a node that belongs to xmlDoc
            // cannot be appended to another document directly.
            nodeToAppend = topicBook.ImportNode(rootNode, true);
            bookNode.AppendChild(nodeToAppend);
        }

        // Runs over the whole book after all topics are imported, so anchors and toc entries
        // follow the order of the list.
        PostProcessToc(bookNode, topicBook);
        
        // create a title node
        CreateBTITitle(bookNode, topicBook, true);

        // load the rule
        XmlNodeReader nodeReader = new XmlNodeReader(bookNode);
        // When titleString is set, CreateBTITitle has just placed the objectTitle as book's first
        // child, ahead of any toc inserted by PostProcessToc.
        XPathDocument docReader = new XPathDocument(nodeReader);
        XPathNavigator rootNav = docReader.CreateNavigator();

        string rulefileName;
        if (forPrint )
        {
            rulefileName = mIllustrationPath + @"wingsprint.xsl";
        }
        else
        {
            rulefileName = mIllustrationPath + @"wings.xsl";
        }
        XslTransform ruleTransform = new XslTransform();
        try
        {
            ruleTransform.Load(rulefileName);
        }
        catch ( System.Exception e )
        {
            throw new ASoapException(this, 500, "Not loaded: " + rulefileName, e);
        }

        // do the transform
        StringWriter docWriter = new StringWriter();
        ruleTransform.Transform(rootNav, null, docWriter, null);

        htmlString = docWriter.ToString();

        // fix the CSS reference
        string cssname = "";
        if ( forPrint )
        {
            cssname = "wings_p.css";
        }
        else
        {
            cssname = "wings_s.css";
        }
        string rewriteString = mIllustrationPath + cssname;
        htmlString = htmlString.Replace("style.css", rewriteString);

        // correct the path to the bitmaps
        string imageString = mIllustrationPath;
        htmlString = htmlString.Replace("picdir", imageString);

        // fix the title
        htmlString = htmlString.Replace("#NavTitle#", mTitleString);


        this.CorrectLanguage(ref htmlString);

        return "<HtmlFile>"+ htmlString + "</HtmlFile>";
    }

    /// <summary>
    /// Same pipeline as the file-list overload, but each entry is an XML string rather than a file
    /// name, so no path check is done; entries equal to string.Empty add nothing to the book.
    /// </summary>
    public string GetHtmlBlurbFromContent( ArrayList contentList, bool forPrint )
    {
        XmlDocument topicBook;
        string htmlString;

		    string ilpath = mLocalDataPath;
		    if ( !ilpath.EndsWith ("\\") )
		    {
			    ilpath = ilpath + "\\";
		    }
		    ilpath = ilpath + "doc\\" + mLanguage + "\\";

        string webpath = mDataPath + mLanguage + "/pdf/";

        // Create XML document, but do no load
        topicBook = new XmlDocument();

        //Insert a explicit root element for the XML book in which the book elements for each content element are inserted as children
        XmlNode bookNode = topicBook.CreateNode(XmlNodeType.Element, "book", "");
        topicBook.AppendChild(bookNode);

        // Create a XmlNamespaceManager for the document with xlink namespace
        NameTable nt = new NameTable();
        XmlNamespaceManager xnameSpace = new XmlNamespaceManager(nt);
        xnameSpace.AddNamespace("xlink", "http://www.w3.org/1999/xlink");
        xnameSpace.AddNamespace("dctm", "http://www.documentum.com");

        for (int index = 0; index < contentList.ToArray().Length; index++)
        {
			string contentXml = (string)contentList[index];
			if ( contentXml == string.Empty )
				continue;

			// lets load the XML file and patch the image links
            XmlDocument xmlDoc = new XmlDocument();
            // Clearing XmlResolver stops LoadXml from resolving external DTDs or entities
            // referenced by the supplied string.
            xmlDoc.XmlResolver = null;
            try
            {
                xmlDoc.LoadXml(contentXml);
            }
            catch (System.Exception e)
            {
                // There is no reader to close here, because the string is parsed directly.
                throw new ASoapException(this, 500, "Not loaded: " + ilpath, e);
            }

            // first patch the image links
            XmlNodeList nodes = xmlDoc.SelectNodes("//image[@xlink:href]", xnameSpace);
            foreach (XmlNode n in nodes)
            {
                string searchName = "xlink:href";
                XmlAttributeCollection attributes = n.Attributes;
                XmlNode attr = attributes.GetNamedItem(searchName);
                string fileString = attr.Value;
                attributes.RemoveNamedItem(searchName);

                // create a new attribute and set it
                XmlAttribute newAttr = xmlDoc.CreateAttribute("src");
                newAttr.Value = mIllustrationPath + fileString + "." + (forPrint ? printImageFormat : screenImageFormat);
                attributes.SetNamedItem(newAttr);
            }

            // then patch the link tags
            nodes = xmlDoc.SelectNodes("//hlink[@xlink:href]", xnameSpace);
            foreach (XmlNode n in nodes)
            {
                string searchName = "xlink:href";
                XmlAttributeCollection attributes = n.Attributes;
                XmlNode attr = attributes.GetNamedItem(searchName);
                string fileString = attr.Value;
                attributes.RemoveNamedItem(searchName);

                // create a new attribute and set it
                XmlAttribute newAttr = xmlDoc.CreateAttribute("href");
                newAttr.Value = fileString;
                attributes.SetNamedItem(newAttr);
            }

            XmlNode rootNode = xmlDoc.DocumentElement;

            // As in the file-list overload, this elementTitle is what PostProcessToc finds later.
            CreateTitleNode (rootNode, xmlDoc);

            XmlNode nodeToAppend;
            nodeToAppend = topicBook.ImportNode(rootNode, true);
            bookNode.AppendChild(nodeToAppend);
        }

        PostProcessToc(bookNode, topicBook);

        // create a title node
        CreateBTITitle(bookNode, topicBook, true);

        // load the rule
        XmlNodeReader nodeReader = new XmlNodeReader(bookNode);
        XPathDocument docReader = new XPathDocument(nodeReader);
        XPathNavigator rootNav = docReader.CreateNavigator();

        string rulefileName;
        if ( forPrint )
        {
            rulefileName = mIllustrationPath + @"wingsprint.xsl";
        }
        else
        {
            rulefileName = mIllustrationPath + @"wings.xsl";
        }
        XslTransform ruleTransform = new XslTransform();
        try
        {
            ruleTransform.Load(rulefileName);
        }
        catch ( System.Exception e )
        {
            throw new ASoapException(this, 500, "Not loaded: " + rulefileName, e);
        }

        // do the transform
        StringWriter docWriter = new StringWriter();
        ruleTransform.Transform(rootNav, null, docWriter, null);

        htmlString = docWriter.ToString();

        // fix the CSS reference
        string cssname = "";
        if ( forPrint )
        {
            cssname = "wings_p.css";
        }
        else
        {
            cssname = "wings_s.css";
        }
        string rewriteString = mIllustrationPath + cssname ;
        htmlString = htmlString.Replace("style.css", rewriteString);

        // correct the path to the bitmaps
        string imageString = mIllustrationPath;
        htmlString = htmlString.Replace("picdir", imageString);

        // fix the title
        htmlString = htmlString.Replace("#NavTitle#", mTitleString);


        this.CorrectLanguage(ref htmlString);

        return "<HtmlFile>" + htmlString + "</HtmlFile>";
    }

   /// <summary>
   /// Builds one print document from several topic files, always with the print image extension,
   /// wingsprint.xsl and wings_p.css; hyperlinks point to per-language PDF files. titleList is read
   /// at the same index as filenameList and decides where objectTitle headings go. Unlike the
   /// GetHtmlBlurb methods it builds no toc, does not replace #NavTitle# and returns the HTML
   /// without the HtmlFile wrapper.
   /// </summary>
   public string GetHtmlPrintFile(ArrayList filenameList, ArrayList titleList)
    {
        XmlDocument topicBook;
        string htmlString;
		// Only the first objectTitle inserted during this call gets the class firstTitle.
		bool isFirstTitle = true;

        // Example: localDataPath 'data' and language 'en' give 'data/Doc/en/' with '/' as
        // separator; Path.Combine adds missing separators.
        string ilpath = Path.Combine(mLocalDataPath, "Doc", mLanguage) + Path.DirectorySeparatorChar;
        // dataPath is concatenated as-is, e.g. 'docs/' and 'en' give 'docs/en/pdf/', but 'docs'
        // would give 'docsen/pdf/'.
        string webpath = mDataPath + mLanguage + "/pdf/";

        // Create XML document, but do no load
        topicBook = new XmlDocument();

        //Insert a explicit root element for the XML book in which the book elements for each content element are inserted as children
        XmlNode bookNode = topicBook.CreateNode(XmlNodeType.Element, "book", "");
        topicBook.AppendChild(bookNode);

        // Any failure inside, including an ASoapException from a failed load, is wrapped again as
        // a 500 'Unhandled Exception' ASoapException.
        try
        {
            // Create a XmlNamespaceManager for the document with xlink namespace
            NameTable nt = new NameTable();
            XmlNamespaceManager xnameSpace = new XmlNamespaceManager(nt);
            xnameSpace.AddNamespace("xlink", "http://www.w3.org/1999/xlink");
            xnameSpace.AddNamespace("dctm", "http://www.documentum.com");

            for (int index = 0; index < filenameList.ToArray().Length; index++)
            {
                string filename = filenameList[index].ToString();

                // lets load the XML file and patch the image links
                CheckPathInFolder(ilpath, ilpath + filename);
                XmlTextReader sourceReader = new XmlTextReader(ilpath + filename, nt);
                XmlDocument xmlDoc = new XmlDocument();
                try
                {
                    xmlDoc.Load(sourceReader);
                }
                catch (System.Exception e)
                {
                    sourceReader.Close();
                    throw new ASoapException(this, 500, "Not loaded: " + ilpath + filename, e);
                }

                // first patch the image links
                XmlNodeList nodes = xmlDoc.SelectNodes("//image[@xlink:href]", xnameSpace);
                foreach (XmlNode n in nodes)
                {
                    string searchName = "xlink:href";
                    XmlAttributeCollection attributes = n.Attributes;
                    XmlNode attr = attributes.GetNamedItem(searchName);
                    string fileString = attr.Value;
                    attributes.RemoveNamedItem(searchName);

                    // create a new attribute and set it
                    XmlAttribute newAttr = xmlDoc.CreateAttribute("src");
                    // Print output always uses the cgm extension here, whatever the caller wants.
                    newAttr.Value = mIllustrationPath + fileString + "." + printImageFormat;
                    attributes.SetNamedItem(newAttr);
                }

                // then patch the link tags
                nodes = xmlDoc.SelectNodes("//hlink[@xlink:href]", xnameSpace);
                 foreach (XmlNode n in nodes)
                {
                    string searchName = "xlink:href";
                    XmlAttributeCollection attributes = n.Attributes;
                    XmlNode attr = attributes.GetNamedItem(searchName);
                    string fileString = attr.Value;
                    attributes.RemoveNamedItem(searchName);

                     // create a new attribute and set it
                    XmlAttribute newAttr = xmlDoc.CreateAttribute("href"); 
                    // Example: href 'X1' with base 'docs/en/pdf/' and language 'en' becomes
                    // 'docs/en/pdf/X1_en.pdf'.
                    newAttr.Value = webpath + fileString + "_" + mLanguage  + ".pdf"; 
                    attributes.SetNamedItem(newAttr);
                }

                sourceReader.Close();

                XmlNode rootNode = xmlDoc.DocumentElement;

                CreateTitleNode (rootNode, xmlDoc);

                // create a title node
                string testTitle  = titleList[index].ToString();
				// A heading is inserted only when the title differs from the previous one, and
				// mTitleString keeps the new value after the call. Starting from a null title,
				// titles A, A, B give headings on topics 0 and 2 only; if titleList[0] equals the
				// current titleString, topic 0 gets none. A titleList shorter than filenameList
				// throws ArgumentOutOfRangeException, which is wrapped below.
				if ( testTitle != mTitleString )
				{
					mTitleString = titleList[index].ToString();
					// The heading goes inside the topic's own root before import, as its first
					// child, ahead of the elementTitle inserted just before.
					CreateBTITitle(rootNode, xmlDoc , isFirstTitle);
					isFirstTitle = false;
				}
                XmlNode nodeToAppend;
                nodeToAppend = topicBook.ImportNode(rootNode, true);

                bookNode.AppendChild(nodeToAppend);
            } 

            // load the rule
            XmlNodeReader nodeReader = new XmlNodeReader(bookNode);
            XPathDocument docReader = new XPathDocument(nodeReader);
            XPathNavigator rootNav = docReader.CreateNavigator();

            string rulefileName = mIllustrationPath + @"wingsprint.xsl";
            XslTransform ruleTransform = new XslTransform();
            try
            {
                ruleTransform.Load(rulefileName);
            }
            catch ( System.Exception e )
            {
                throw new ASoapException(this, 500, "Not loaded: " + rulefileName, e);
            }
            // do the transform
            StringWriter docWriter = new StringWriter();
            ruleTransform.Transform(rootNav, null, docWriter, null);

            htmlString = docWriter.ToString();

            // fix the CSS reference
            string cssname = "wings_p.css";

            string rewriteString = mIllustrationPath + cssname ;
            htmlString = htmlString.Replace("style.css", rewriteString);

            // correct the path to the bitmaps
            string imageString = mIllustrationPath;
            htmlString = htmlString.Replace("picdir", imageString);

            this.CorrectLanguage(ref htmlString);
        }

        catch (System.Exception e)
        {
            throw new ASoapException(this, 500, "Unhandled Exception", e);
        }

        // htmlString is always assigned when control reaches here, because every failure inside
        // the try throws.
        return htmlString;
    }

    // creates the tile node
    public void CreateBTITitle ( XmlNode elemNode, XmlDocument xmlDoc, bool isFirst )
    {
        // check if empty
        if ( ( this.mTitleString == null) || ( this.mTitleString == string.Empty ) )
        {
            // Does nothing when titleString is null or empty, so callers can call it without
            // checking.
            return;
        }

        // create element
        XmlElement eltTitle = xmlDoc.CreateElement("objectTitle");

		// isFirst marks the heading with class firstTitle; later headings carry no class.
		if ( isFirst )
		{
        // create class attribute
        XmlAttribute titleClassAttr = xmlDoc.CreateAttribute("class");
		titleClassAttr.Value = "firstTitle";
		eltTitle.Attributes.SetNamedItem(titleClassAttr);
		}

        // set the title
        eltTitle.InnerText = mTitleString;

        // add to doc
        if (elemNode.HasChildNodes)
        {
            // Inserted as first child, so of several elements placed this way the one inserted
            // last ends up first.
            elemNode.InsertBefore(eltTitle, elemNode.FirstChild);
        }
        else
        {
            elemNode.AppendChild(eltTitle);
        }
    }

    // adds the mimer titles above all the toc entries
    public void CreateTitleNode(XmlNode elemNode, XmlDocument xmlDoc)
    {
        // this will help us to NOT search for the ns always
        NameTable nt = new NameTable();
        XmlNamespaceManager xnameSpace = new XmlNamespaceManager(nt);
        xnameSpace.AddNamespace("xlink", "http://www.w3.org/1999/xlink");
        xnameSpace.AddNamespace("dctm", "http://www.documentum.com");

        XmlAttributeCollection contAttrColl = elemNode.Attributes;
        string elemName = elemNode.Name;
        string elemTitle = "";
        string idRef = "";

        // For a procedure element the lookup key is its type attribute instead of the element
        // name, e.g. a procedure with type 'X' is looked up as 'X'.
        if ( elemName == "procedure")
        {
            string type = "type";
            XmlNode typeNode = contAttrColl.GetNamedItem(type);
            elemName = typeNode.Value;
        }

        // use the mimer translation table to get the "real"/"pretty" title
        // normally we want to hide the not very user friendly names

        int titleIndex = mMimerTranslations.IndexOfKey(elemName);
        // A key missing from the table leaves the title empty; the elementTitle is still created,
        // but PostProcessToc ignores titles with empty text.
        if ( titleIndex >= 0  )
        {
            elemTitle = mMimerTranslations.GetByIndex(titleIndex).ToString();
        }

        
        // extract the id
        string idName = "documentum-object-id";
        XmlNode idNode = contAttrColl.GetNamedItem(idName);
        // The root's documentum-object-id becomes the elementTitleId attribute, which
        // PostProcessToc uses as anchor name and link target.
        idRef = idNode.Value;

        XmlElement eltTitle = xmlDoc.CreateElement("elementTitle");
        eltTitle.InnerText = elemTitle;

        XmlAttributeCollection titleAttrColl = eltTitle.Attributes;
        XmlAttribute elementTitleIdAttr = xmlDoc.CreateAttribute("elementTitleId");
        elementTitleIdAttr.Value = idRef;
        titleAttrColl.SetNamedItem(elementTitleIdAttr);

        // add to doc
        if (elemNode.HasChildNodes)
        {
            elemNode.InsertBefore(eltTitle, elemNode.FirstChild);
        }
        else
        {
            elemNode.AppendChild(eltTitle);
        }
     }

   // we have to determine if we are equal to the 
   // number of descriptions.
   // if there is only ONE description, do not create a book
   // toc
   public void PostProcessToc(XmlNode rootNode, XmlDocument xmlDoc)
    {
        // this will help us to NOT search for the ns always
        ArrayList tocTitles = new ArrayList();
        // tocTitles and tocTitleIds are parallel lists in document order; tocSubTitles holds only
        // section entries, keyed by their generated id, so a key lookup separates section rows
        // from topic rows.
        ArrayList tocTitleIds = new ArrayList();
        SortedList tocSubTitles = new SortedList();

        NameTable nt = new NameTable();
        XmlNamespaceManager xnameSpace = new XmlNamespaceManager(nt);
        xnameSpace.AddNamespace("xlink", "http://www.w3.org/1999/xlink");
        xnameSpace.AddNamespace("dctm", "http://www.documentum.com");

        // get all the descriptions
        XmlNodeList nodes = rootNode.SelectNodes("//*[@class='description']", xnameSpace);
        // The query starts with //, so it searches the whole document that owns rootNode, not only
        // below it; only elements whose class is 'description' get toc entries.
        foreach (XmlNode n in nodes)
        {
          // get title
          XmlNode titleNode = n.SelectSingleNode("elementTitle", xnameSpace);
          // Descriptions without an elementTitle child, or whose title text or elementTitleId is
          // empty, are left out of the toc.
          if ( titleNode == null)
          {
            continue;
          }
          string idName = "elementTitleId";
          string titleStr = titleNode.InnerText;
          string idRef = "";

          XmlAttributeCollection titleAttrColl = titleNode.Attributes;
          
          XmlNode id = titleAttrColl.GetNamedItem(idName);
          if ( id != null )
          {
            idRef = id.Value;
          }
          if ( (idRef == "") || ( titleStr == ""))
          {
            continue;
          }

          // find the descriptiontitle element
          XmlNode descTitleNode = n.SelectSingleNode("wsm-description-title", xnameSpace);
          if ( descTitleNode != null)
          {
          // Example: elementTitle text 'Description' with a wsm-description-title 'Brakes' gives
          // the entry 'Description - Brakes'.
          titleStr = titleStr  + " - " + descTitleNode.InnerText;          
          }

          // create element
          XmlElement eltTitle = xmlDoc.CreateElement("a");
          XmlAttributeCollection attributes = eltTitle.Attributes;

          // create class attribute
          XmlAttribute titleClassAttr = xmlDoc.CreateAttribute("name");
          // The anchor named by the object id becomes the first child of elementTitle and gives
          // the toc link its target.
          titleClassAttr.Value = idRef;
          attributes.SetNamedItem(titleClassAttr);

          // add to doc
          titleNode.InsertBefore(eltTitle, titleNode.FirstChild);

          // save the title
          tocTitles.Add(titleStr);
          tocTitleIds.Add(idRef);

          int index = 0;
          // count the section elements
          XmlNodeList sectionElements = n.SelectNodes("./section", xnameSpace);
          // Only direct section children of the description are counted.
          int count = sectionElements.Count;
          for (int i = 0; i <count;i++)
          {
            // index grows for every section, including sections without a title, so ids follow
            // section position: the second section of object 'abc' gets '2abc'.
            index++;
            XmlNode sectionNode = sectionElements.Item(i);
            if (sectionNode != null)
            {
              // get the title
              XmlNode sectionTitleNode = sectionNode.SelectSingleNode("title", xnameSpace);
              if (sectionTitleNode != null)
              {
                string stitleStr = sectionTitleNode.InnerText;
                string stitleRef = index.ToString() + idRef;

                // append title
                // create element
                eltTitle = xmlDoc.CreateElement("a");
                attributes = eltTitle.Attributes;

                // create class attribute
                titleClassAttr = xmlDoc.CreateAttribute("name");
                titleClassAttr.Value = stitleRef;
                attributes.SetNamedItem(titleClassAttr);
                // add to doc
                sectionNode.InsertBefore(eltTitle, sectionNode.FirstChild);

                // save the subtitle info - the index is the parent (wsm element)
                tocTitles.Add(stitleStr);
                tocTitleIds.Add(stitleRef);
                // SortedList.Add throws ArgumentException for a repeated key, which happens if the
                // same object id appears in two descriptions with titled sections.
                tocSubTitles.Add(stitleRef, stitleStr); 
              }
            }
          }           
        }
      // Only create the index if there are more than one description or ONE description
      // and subtitles
      if (tocTitles.Count > 1 || (tocTitles.Count==1 && tocSubTitles.Count>0))
      {
      // after processing document, create a table over contents...
      XmlElement eltTOC = xmlDoc.CreateElement("toc");

      // A toc is built only for two or more entries, or for one entry plus section entries; a
      // single description without titled sections gets none. eltTOCRow holds the latest topic
      // row, and the section entries that follow a description's entry in the lists are attached
      // to it.
      XmlElement eltTOCRow = null;

      for ( int i = 0; i < tocTitles.Count; i++)
      {
          string tocTitle = (string)tocTitles[i];
          string tocRef = (string)tocTitleIds[i];

          XmlElement eltSub = null;
          bool isSub = false;

          // Section ids are keys of tocSubTitles; every other entry starts a new tocrow.
          if (tocSubTitles.ContainsKey(tocRef))
          {
              // we are a section/sub, find the parents info:
              string subInfo = tocSubTitles[tocRef].ToString();
              // create sub element
              eltSub = xmlDoc.CreateElement("subrow");
              isSub = true;
          }
          else
          {
              // the big row, create a tocrow
              eltTOCRow = xmlDoc.CreateElement("tocrow");
          }
          XmlElement eltLink = xmlDoc.CreateElement("a");
          // create class attribute
          XmlAttributeCollection attributes = eltLink.Attributes;
          XmlAttribute aClassAttr = xmlDoc.CreateAttribute("class");
          aClassAttr.Value = isSub ? "subrow" : "tocrow";
          attributes.SetNamedItem(aClassAttr);
          // create href attribute
          XmlAttribute aHrefAttr = xmlDoc.CreateAttribute("href");
          aHrefAttr.Value = "#" + tocRef;
          attributes.SetNamedItem(aHrefAttr);
          // add to doc
          eltTOCRow.InsertBefore(eltLink, eltTOCRow.FirstChild);
          eltLink.InnerText = tocTitle;
          // AppendChild moves a node that is already in the tree, so the link inserted just above
          // ends up as the row's last child; for sections it is then moved again into the subrow.
          eltTOCRow.AppendChild(eltLink);

          if (eltSub != null)
          {
              // add the subrow
              eltSub.AppendChild(eltLink);
              eltTOCRow.AppendChild(eltSub);
          }
          // add the tocrow
          eltTOC.AppendChild(eltTOCRow);

      }

      // add to doc
      XmlNode firstChild = xmlDoc.FirstChild;
      // In the callers here xmlDoc.FirstChild is the book element, so the toc becomes book's first
      // child; CreateBTITitle, called afterwards, puts the objectTitle in front of it.
      firstChild.InsertBefore(eltTOC, firstChild.FirstChild);
      }
    }

    /// <summary>
    /// Relabels the encoding from utf-16, as written through a StringWriter, to utf-8; every
    /// occurrence of the text utf-16 is replaced, not only the one in the declaration.
    /// </summary>
    public void CorrectLanguage( ref string htmlString)
    {
        htmlString = htmlString.Replace("utf-16","utf-8");
    }

    // the language is a single folder name and the file has to lie below the folder
    private void CheckPathInFolder(string folder, string path)
    {
      // The language is rejected when it holds any invalid file-name character, which includes the
      // platform's directory separator, or when it is made only of dots such as '.' or '..'; a
      // null language skips this test.
      if ( mLanguage != null && ( mLanguage.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0
           || ( mLanguage.Length > 0 && mLanguage.Trim('.').Length == 0 ) ) )
      {
        throw new ASoapException(this, 500, "Not loaded: " + path, new UnauthorizedAccessException());
      }

      // Both paths are normalized with GetFullPath, which resolves '..' segments and, for relative
      // paths, the current directory; an empty folder or path stands for the current directory.
      string root = Path.GetFullPath(string.IsNullOrEmpty(folder) ? "." : folder);
      if ( !root.EndsWith(Path.DirectorySeparatorChar.ToString()) )
      {
        // The trailing separator keeps a sibling such as 'doc/en2/x.xml' from passing a check
        // against 'doc/en'.
        root = root + Path.DirectorySeparatorChar;
      }
      string full = Path.GetFullPath(string.IsNullOrEmpty(path) ? "." : path);
      // The comparison ignores case; e.g. folder 'doc/en/' with path 'doc/en/../de/x.xml' resolves
      // to 'doc/de/x.xml' and is rejected.
      if ( !full.StartsWith(root, StringComparison.OrdinalIgnoreCase) )
      {
        throw new ASoapException(this, 500, "Not loaded: " + path, new UnauthorizedAccessException());
      }
    }

    /// <summary>
    /// Lists the images referenced by the topic named by fileName, which is looked up below
    /// dataPath rather than localDataPath, as an ImageList of Image elements with the screen
    /// extension.
    /// </summary>
    public string GetImages()
    {
      string dpath = Path.Combine(mDataPath, "Doc", mLanguage) + Path.DirectorySeparatorChar;
      string filename = dpath + mFileName;
      CheckPathInFolder(dpath, filename);


      // Starts null; concatenating onto null gives just the added text, and a topic with no images
      // yields '<ImageList></ImageList>'.
      string elementString = null;

      try
      {
        // lets load the XML file and patch the image links
        NameTable nt = new NameTable();
        XmlNamespaceManager xnameSpace = new XmlNamespaceManager(nt);
        xnameSpace.AddNamespace("xlink", "http://www.w3.org/1999/xlink");
        xnameSpace.AddNamespace("dctm", "http://www.documentum.com");

        XmlTextReader sourceReader = new XmlTextReader(filename, nt);

        XmlDocument xmlDoc = new XmlDocument();
        try
        {
          xmlDoc.Load(sourceReader);
        }
        catch (System.Exception e)
        {
          sourceReader.Close();
          throw new ASoapException(this, 500, "Not loaded: " + filename, e);
        }

        // get the image list
        XmlNodeList nodes = xmlDoc.SelectNodes("//image[@xlink:href]", xnameSpace);
        foreach (XmlNode n in nodes)
        {
          string searchName = "xlink:href";
          XmlAttributeCollection attributes = n.Attributes;
          XmlNode attr = attributes.GetNamedItem(searchName);
          // Example: href 'P1' with illustration path 'ill/' adds <Image>ill/P1.jpg</Image>.
          string fileString = attr.Value;

          // create image list XML
          elementString += "<Image>" + mIllustrationPath + fileString + "." + screenImageFormat + "</Image>";
        }
        sourceReader.Close();

        return "<ImageList>"+ elementString + "</ImageList>";

      }
      catch (System.Exception e)
      {
        // Every failure, including the ASoapException from a failed load, is wrapped in a second
        // ASoapException.
        throw new ASoapException(this, 500, "Unhandled Exception", e);
      }
    }

    /// <summary>
    /// Produces the same listing for every key of filenameList, in the list's sorted key order,
    /// checking each file against the language folder first; the values are not used.
    /// </summary>
    public string GetImages(SortedList filenameList)
    {
        string dpath = Path.Combine(mDataPath, "Doc", mLanguage) + Path.DirectorySeparatorChar;
        string elementString = null;

        // lets load the XML file and patch the image links
        try
        {
            // this will contain the refs
            NameTable nt = new NameTable();
            XmlNamespaceManager xnameSpace = new XmlNamespaceManager(nt);
            xnameSpace.AddNamespace("xlink", "http://www.w3.org/1999/xlink");
            xnameSpace.AddNamespace("dctm", "http://www.documentum.com");

            foreach (string filename in filenameList.Keys)
            {
                CheckPathInFolder(dpath, dpath + filename);
                XmlTextReader sourceReader = new XmlTextReader(dpath + filename, nt);

                XmlDocument xmlDoc = new XmlDocument();
                try
                {
                    xmlDoc.Load(sourceReader);
                }
                catch (System.Exception e)
                {
                    sourceReader.Close();
                    throw new ASoapException(this, 500, "Not loaded: " + dpath + filename, e);
                }

                // get the image list
                XmlNodeList nodes = xmlDoc.SelectNodes("//image[@xlink:href]", xnameSpace);
                foreach (XmlNode n in nodes)
                {
                    string searchName = "xlink:href";
                    XmlAttributeCollection attributes = n.Attributes;
                    XmlNode attr = attributes.GetNamedItem(searchName);
                    string fileString = attr.Value;

                    // create image list XML
                    elementString += "<Image>" + mIllustrationPath + fileString + "." + screenImageFormat + "</Image>";
                }
                sourceReader.Close();
            }

            return "<ImageList>" + elementString + "</ImageList>";

        }
        catch (System.Exception e)
        {
            throw new ASoapException(this, 500, "Unhandled Exception", e);
        }
    }

    /// <summary>
    /// Parses an XML string and stores the text of the fileName child of each Element element as
    /// both key and value of a sorted list, the shape that GetImages(SortedList) iterates.
    /// </summary>
    public SortedList GetElementList ( string docSectionXml )
      {
      SortedList elementList = new SortedList();

      StringReader readerStr = new StringReader(docSectionXml);

      XmlDocument xmlDoc = new XmlDocument();
      // Disables resolution of external resources while the caller's string is parsed.
      xmlDoc.XmlResolver = null;
      try
      {
        xmlDoc.Load(readerStr);
      }
      catch (System.Exception e)
      {
        throw new ASoapException(this, 500, "Not loaded from buffer ", e);
      }

      // extract the data
      XmlNode root = xmlDoc.DocumentElement;

      // //Element finds Element nodes at any depth in the document.
      XmlNodeList elementNodeList = root.SelectNodes("//Element");
      foreach ( XmlNode objNode in elementNodeList )
        {
          XmlNode tmpNode = objNode.SelectSingleNode("fileName");
          // SortedList.Add throws ArgumentException when the same fileName occurs twice, and that
          // exception is not wrapped.
          elementList.Add ( tmpNode.InnerText, tmpNode.InnerText);
        }
      readerStr.Close();

        return elementList;
      }
  }
}
