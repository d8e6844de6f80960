/*
 * Six syntax languages: plain text, HTML, CSS, JavaScript, JSON and XML.
 */
using System.Drawing.Text;

namespace BrowserPro.UI;

public enum CodeSyntaxLanguage
{
    PlainText,
    Html,
    Css,
    JavaScript,
    Json,
    Xml
}
