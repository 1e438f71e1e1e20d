using System.Windows.Forms;

/// <summary>
/// A small window shown while a database loads.
/// </summary>
internal sealed class ProgressWindow : Form
{
	public ProgressWindow()
	{
		Text = "CALMETIX";
		Width = 240;
		Height = 80;
		StartPosition = FormStartPosition.CenterScreen;
		Controls.Add(new Label { Text = "Loading...", Dock = DockStyle.Fill, TextAlign = System.Drawing.ContentAlignment.MiddleCenter });
	}

	public void CloseWindow()
	{
		Close();
	}
}
