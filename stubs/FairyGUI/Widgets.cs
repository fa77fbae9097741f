// Stand-in for FairyGUI's leaf objects: loaders, texts, inputs, groups, images, graphs and progress
// bars. They keep their values; nothing is drawn.
using UnityEngine;

namespace FairyGUI
{
    /// <summary>
    /// Plain value holders for FairyGUI widgets, where only GLoader has logic: setting url or
    /// texture drops the old content first, passing a texture loaded from outside to FreeExternal.
    /// </summary>
    public class NTexture
    {
        public NTexture(Texture texture)
        {
            nativeTexture = texture;
        }

        public Texture nativeTexture { get; private set; }
    }

    /// <summary>
    /// Shows a package item (ui://) or an outside texture, which LoadExternal fetches.
    /// </summary>
    public class GLoader : GObject
    {
        string _url;
        NTexture _texture;
        bool _external;

        public float fillAmount;

        public string url
        {
            get { return _url; }
            set
            {
                if (_url == value)
                {
                    return;
                }
                ClearContent();
                _url = value;
                if (string.IsNullOrEmpty(value))
                {
                    return;
                }
                if (!value.StartsWith("ui://"))
                {
                    LoadExternal();
                }
                else if (UIPackage.GetItemByURL(value) == null)
                {
                    Debug.LogWarning("FairyGUI: no package item " + value);
                }
            }
        }

        public override string icon
        {
            get { return url; }
            set { url = value; }
        }

        public NTexture texture
        {
            get { return _texture; }
            set
            {
                url = null;
                ClearContent();
                _texture = value;
            }
        }

        protected virtual void LoadExternal()
        {
            Texture texture = Resources.Load<Texture>(url);
            if (texture != null)
            {
                onExternalLoadSuccess(new NTexture(texture));
            }
            else
            {
                onExternalLoadFailed();
            }
        }

        protected virtual void FreeExternal(NTexture texture)
        {
        }

        protected virtual void onExternalLoadSuccess(NTexture texture)
        {
            _texture = texture;
            _external = true;
        }

        protected virtual void onExternalLoadFailed()
        {
        }

        void ClearContent()
        {
            if (_external && _texture != null)
            {
                FreeExternal(_texture);
            }
            _texture = null;
            _external = false;
        }

        public override void Dispose()
        {
            ClearContent();
            base.Dispose();
        }
    }

    public class GTextField : GObject
    {
        public Color color = Color.black;
    }

    public class GTextInput : GTextField
    {
    }

    /// <summary>
    /// Hiding a group hides the objects in it.
    /// </summary>
    public class GGroup : GObject
    {
    }

    public class GImage : GObject
    {
        public Color color = Color.white;
    }

    public class GGraph : GObject
    {
    }

    public class GProgressBar : GComponent
    {
        public double max = 100;
        public double value;
    }
}
