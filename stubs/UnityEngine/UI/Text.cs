// Stand-in for Unity: UnityEngine.UI.Text, a UI label's text and font size.
namespace UnityEngine.UI;

public class Text : Graphic
{
	[SerializeField] private string m_Text = "";

	public virtual string text { get { return m_Text; } set { m_Text = value ?? ""; } }
	[field: SerializeField] public int fontSize { get; set; } = 14;
}
