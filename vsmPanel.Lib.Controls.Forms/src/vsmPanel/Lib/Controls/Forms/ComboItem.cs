/*
 * Pairs a value with display text for list controls; ToString returns the text so a ComboBox shows
 * it, while code reads Value.
 */
namespace vsmPanel.Lib.Controls.Forms
{
	public class ComboItem<T>
	{
		T m_Value;

		string m_sText;

		public ComboItem(T value, string sText)
		{
			m_Value = value;
			m_sText = sText;
		}

		public string Text
		{
			get { return m_sText; }
			set { m_sText = value; }
		}

		public T Value
		{
			get { return m_Value; }
			set { m_Value = value; }
		}

		public override int GetHashCode()
		{
			return m_Value.GetHashCode();
		}

		public override string ToString()
		{
			return m_sText;
		}
	}
}
