/*
 * Fills the shop buttons `btnGoods1`, `btnGoods2` and so on from `PayManager.Instance.Products` in
 * order, storing each product on its button's `data`. A click hands that product to
 * `PayManager.StartPay`.
 */
using FairyGUI;
using UnityEngine;

public class ShopUIController : MonoBehaviour
{
    private GComponent _ui;
    public GComponent UI
    {
        get { return _ui; }
        set { _ui = value; Init(); }
    }

    private void Init()
    {
        UI.GetChild("btnClose").onClick.Add(OnClose);
        // Product i goes to the button named `btnGoods(i+1)`; products without a matching button
        // are skipped. For example, 6 products and 4 buttons show only the first 4.
        for (int i = 0; i < PayManager.Instance.Products.Count; i++)
        {
            GObject goods = UI.GetChild("btnGoods"+(i+1));
            if(goods!=null)
            {
                ShowOneChargeUI(goods, PayManager.Instance.Products[i]);
            }
        }
    }

    void ShowOneChargeUI(GObject chargeUI, ProductInfo productInfo)
    {
        GComponent button = chargeUI.asCom;

        button.GetChild("txtCoin").text = productInfo.Coins.ToString();
        // A store-supplied localized price is used when present; otherwise the price is shown with
        // a yuan sign.
        if(!string.IsNullOrEmpty(productInfo.LocalPrice))
        {
            button.GetChild("txtPrice").text = productInfo.LocalPrice;
        }
        else
        {
            button.GetChild("txtPrice").text = "￥" + productInfo.Price;
        }

        button.GetChild("numhongbao").text = productInfo.Bonus.ToString();

        //确定奖励的类型图片
        switch(productInfo.BonusTp)
        {
            case 1:
                button.GetChild("bonusIcon").asLoader.url = UIPackage.GetItemURL(Const.MainPackageName, "bean");
                break;
            case 2:
                button.GetChild("bonusIcon").asLoader.url = UIPackage.GetItemURL(Const.MainPackageName, "hongbao_a");
                break;
            case 3:
                button.GetChild("bonusIcon").asLoader.url = UIPackage.GetItemURL(Const.MainPackageName, "hongbao_b");
                break;
            case 4:
                button.GetChild("bonusIcon").asLoader.url = UIPackage.GetItemURL(Const.MainPackageName, "hongbao_c");
                break;
        }
            
         // The product is attached here because `BtnRechargeClick` reads it back from the clicked
         // button.
         button.data = productInfo;
        button.onClick.Add(BtnRechargeClick);
    }

    void BtnRechargeClick(EventContext context)
    {
        ProductInfo p = (context.sender as GObject).data as ProductInfo;
        PayManager.Instance.StartPay(p);
    }

    void OnClose()
    {
        UI.Dispose();
    }
}
