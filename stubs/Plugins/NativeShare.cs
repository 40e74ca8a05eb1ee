// Stand-in for the NativeShare plug-in: Share prints the text and files it would hand the phone's share sheet.
using System;
using System.Collections.Generic;

public class NativeShare
{
	readonly List<string> files = new List<string>();
	string text = "";

	public NativeShare AddFile(string filePath, string mime = null)
	{
		files.Add(filePath);
		return this;
	}

	public NativeShare SetText(string text)
	{
		this.text = text;
		return this;
	}

	public void Share()
	{
		Console.Out.WriteLine("Share sheet: \"" + text + "\" files: " + string.Join(", ", files));
	}
}
