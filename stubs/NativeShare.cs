// Stand-in for the phone's share sheet: Share prints the text given to SetText.
using System;

public class NativeShare
{
    private string text;

    public NativeShare SetText(string text)
    {
        this.text = text;
        return this;
    }

    public void Share() => Console.WriteLine("share: " + this.text);
}
