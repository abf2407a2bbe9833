using System.IO;
using System.Xml.Serialization;
using System.Windows.Controls;

using vsmPanel.Presentation.Controls;

namespace vsmPanel.Presentation
{
  public class MockServerGenericList : IServerGenericList
  {
    public TextBox Out { get; set; }

    public void Send(GenericListActionMessage message)
    {
      XmlSerializer serializer = new XmlSerializer(typeof(GenericListActionMessage));
       
      using (StringWriter sw = new StringWriter())
      {
        serializer.Serialize(sw, message);

        // Out must be assigned before Send is called, or this line throws.
        Out.Text = sw.ToString();
      }
    }
  }
}
