using System.Globalization;
using System.Xml;
using ParamObj;

namespace Pegasus.Backend.Core.DataObjects
{
    /// <summary>
    /// The quant results of a measurement: groups of results, as stored in a PARAM element.
    /// Example: &lt;PARAM&gt;&lt;GROUP Title="Concentration"&gt;&lt;RESULT Title="Concentration"
    /// ResultType="NucleicAcidConcContent" Value="52.31" /&gt;&lt;/GROUP&gt;&lt;/PARAM&gt;.
    /// </summary>
    public class SpectrumResults : QuantResultGroup
    {
        /// <summary>
        /// Adds a group for every child element of the PARAM element, and a result for every
        /// child of a group. A value that reads as an invariant number is kept as a double.
        /// </summary>
        public void LoadObject(XmlElement paramElement)
        {
            foreach (XmlElement groupElement in paramElement.ChildNodes)
            {
                var group = new QuantResultGroup { Title = groupElement.GetAttribute("Title") };
                foreach (XmlElement resultElement in groupElement.ChildNodes)
                {
                    var text = resultElement.GetAttribute("Value");
                    double number;
                    group.SubComponents.Add(new QuantResultElement
                    {
                        Title = resultElement.GetAttribute("Title"),
                        ResultType = resultElement.GetAttribute("ResultType"),
                        Value = double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out number) ? (object)number : text
                    });
                }

                SubComponents.Add(group);
            }
        }
    }
}
