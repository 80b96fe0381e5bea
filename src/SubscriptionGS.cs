/*
 * Subscription button: Init shows the localized price and adds a click that starts buying the
 * product whose ID is key.
 */
using UnityEngine.UI;
using UnityEngine;

public class SubscriptionGS : MonoBehaviour
{
    public string key;
    public Text txt_price;

    public void Init(string _price)
    {
        txt_price.text = _price;
        GetComponent<Button>().onClick.AddListener(OnClickBtn);
    }

    private void OnClickBtn()
    {
        print("Subscription OK");
        PurchaseManagerGS.Instance.BuyProductID(key);
    }
}
