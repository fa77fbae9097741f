using System.Collections.Generic;
using UnityEngine;
public class I18NResource
{
    private const string BUNDLE_NAME = "localizetext";
    private static Dictionary<string, string> _textsForOneLanguage = new Dictionary<string, string>();
    private static string _localizePost = string.Empty;

	public static void InitTextsForOneLanguage()
	{
		_textsForOneLanguage.Clear();

		string post = GetLocalizePost();


		string text = Resources.Load<TextAsset>("LocalText/txt" + post).text;

		string[] lines = Tools.SplitTextWithLines(text);
		foreach(var line in lines)
		{
			int index = line.IndexOf(":");
			if(index > 0)
			{
				string key = line.Substring(0,index).Replace("\\n","\n");
				string value = line.Substring(index + 1).Replace("\\n","\n");
				if(_textsForOneLanguage.ContainsKey(key))
				{
					Debug.LogError(key);
				}else{
					_textsForOneLanguage.Add(key, value);
				}
			}
		}
	}

	public static string GetText(string key)
	{
		if (_textsForOneLanguage.ContainsKey(key))
			return _textsForOneLanguage[key];

		Debug.LogError("不存在key " + key);

		return string.Empty;
	}

    /// <summary>
    /// 描述:本地化后缀，如果本地化存储中未存储，则按系统语言初始化，默认为英语
    /// 参数:无
    /// 返回:string
    /// </summary>
    public static string GetLocalizePost()
    {

        if (!string.IsNullOrEmpty(_localizePost))
        {
            return _localizePost;
        }

        _localizePost = PlayerPrefs.GetString("lang");

        if (!string.IsNullOrEmpty(_localizePost))
        {
            return _localizePost;
        }

        switch (Application.systemLanguage)
        {
		case SystemLanguage.ChineseSimplified:
			_localizePost = "_zh";
			break;
		case SystemLanguage.ChineseTraditional:
			_localizePost = "_tr";
			break;
		case SystemLanguage.Korean:
			_localizePost = "_ko";
			break;
		case SystemLanguage.Japanese:
			_localizePost = "_ja";
			break;
		case SystemLanguage.English:
			_localizePost = "_en";
            break;
        case SystemLanguage.Unknown:
        case SystemLanguage.Chinese:
            {
#if (UNITY_ANDROID)
                string systemLanguageNative = GetSystemLanguageNative();
#elif (UNITY_IPHONE)
				string systemLanguageNative = IOSSysUtil.SystemLanguage ();
#else
				string systemLanguageNative = Application.systemLanguage.ToString();
#endif
                systemLanguageNative = systemLanguageNative.ToLower().Trim();
                if (systemLanguageNative.StartsWith("zh"))
                {
                    if (systemLanguageNative.StartsWith("zh-hans"))
                    {
                        _localizePost = "_zh";
                    }
                    else if (systemLanguageNative.StartsWith("zh-chs"))
                    {
                        _localizePost = "_zh";
                    }
                    else if (systemLanguageNative.StartsWith("zh-cn"))
                    {
                        _localizePost = "_zh";
                    }
                    else if (systemLanguageNative.StartsWith("zh-sg"))
                    {
                        _localizePost = "_zh";
                    }
                    else
                    {
						_localizePost = "_tr";
                    }
                }
				else if (systemLanguageNative.StartsWith("ko"))
				{
					_localizePost = "_ko";
				}
				else if (systemLanguageNative.StartsWith("ja"))
				{
					_localizePost = "_ja";
				}
				else
				{
					_localizePost = "_en";
				}
                break;
            }
        default:
            _localizePost = "_en";
            break;
        }

		if (_localizePost != "_zh" && _localizePost != "_tr") {
			_localizePost = "_en";
		}

        PlayerPrefs.SetString("lang", _localizePost);

        return _localizePost;
    }

	public void ResetLocalizePost(string post)
	{
		_localizePost = post;
		PlayerPrefs.SetString ("lang", post);
		InitTextsForOneLanguage ();
	}

	public static void SavePost(string post)
	{
		_localizePost = post;
		PlayerPrefs.SetString ("lang", post);
	}

	private static string GetSystemLanguageNative()
	{
#if (UNITY_ANDROID)
		
		string localizePost = "zh-hans";
		var clsLocale=new AndroidJavaClass("java/util/Locale");
		var objLocale=clsLocale.CallStatic<AndroidJavaObject>("getDefault");
		localizePost=objLocale.Call<string>("getLanguage");
		localizePost=localizePost.ToLower();
		if(localizePost.Equals("zh")){
			string country=objLocale.Call<string>("getCountry").ToLower();
			if(country.Equals("cn")){
				localizePost="zh-hans";
			}else if(country.Equals("tw")){
				localizePost="zh-hant";
			}else if(country.Equals("hk")){
				localizePost="zh-hant";
			}else if(country.Equals("mo")){
				localizePost="zh-hant";
			}
		}
		return localizePost;
#else
		return string.Empty;
#endif		
	}
}
