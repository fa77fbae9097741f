using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The charge shop's products, from PlayerInfo.ProductInfo. A purchase keeps the product under
/// Key until the server reports the charge (message 2), and asks the server for a pay order, which
/// comes back as message 9 and goes to the WeChat payment.
/// </summary>
public class PayManager
{
    public static readonly string Key = "payproduct";

    public static PayManager Instance { get; private set; }

    public List<ProductInfo> Products { get; private set; }

    public static void Init(string productInfo)
    {
        Instance = new PayManager();
        Instance.Products = JsonUtility.FromJson<Serialization<ProductInfo>>(productInfo).ToList();
    }

    public void StartPay(ProductInfo product)
    {
        PlayerPrefs.SetString(Key, product.Id);
        Player.Mine.ReqSetInfoInMainThread(SetInfoHead.PayOrder, product.Id);
    }
}
