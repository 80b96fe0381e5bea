/*
 * One store product button: Init shows its localized title and price and adds a click that buys
 * the product whose ID is key.
 */
using UnityEngine.UI;
using UnityEngine;

public class ProductGS : MonoBehaviour
{
    public string key;
    public Text txt_title, txt_price;

    public void Init(string _price, string _title)
    {
        txt_price.text = _price;
        txt_title.text = _title;

        GetComponent<Button>().onClick.AddListener(OnClickBtn);
    }

    private void OnClickBtn()
    {
        PurchaseManagerGS.Instance.BuyProductID(key);
    }
}
