using System.IO;
using FairyGUI;

/// <summary>
/// A loader that takes an outside url (not ui://) through FileHelper and its cache folder.
/// </summary>
public class MyLoader : GLoader
{
    protected override void LoadExternal()
    {
        FileHelper.GetTexture(Path.GetFileName(url), (texture) =>
        {
            if (texture != null)
            {
                onExternalLoadSuccess(new NTexture(texture));
            }
            else
            {
                onExternalLoadFailed();
            }
        }, url);
    }

    protected override void FreeExternal(NTexture texture)
    {
    }
}
