/*
 * Base for the XML-backed entities, giving them one lookup that returns a child element's text, or
 * an empty string when the container or child is null.
 */
using System.Xml.Linq;

namespace BravaLor.Datasources.Highrise.Entities
{
    public abstract class Entity
    {
        protected string GetElementValue(XContainer element, string name)
        {
            if ((element == null) || (element.Element(name) == null))
            {
                return string.Empty;
            }
            else
            {
                return element.Element(name).Value;
            }
        }
    }
}
