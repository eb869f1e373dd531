/*
 * Holds a payment points reply: a result, the list of purchasable items and the current discount's
 * timer, image and title, with one PayItem per offer. The ToString methods format these values as
 * text.
 */
using System.Collections.Generic;

[System.Reflection.ObfuscationAttribute(Exclude = true, ApplyToMembers = true)]
class PPoints {
    public string result;
    public List<PayItem> pointsList;
    public long discountTimer;
    public string discountUrlImage;
    public string discountTitle;

    public PPoints() {

    }

    /// <summary>
    /// Each item goes through PayItem.ToString followed by "; "; a null pointsList makes the
    /// foreach throw.
    /// </summary>
    public override string ToString() {
        string str = "PPoints = [";
        foreach (PayItem item in pointsList) {
            str += item + "; ";
        }
        return str + "]";
    }
}

[System.Reflection.ObfuscationAttribute(Exclude = true, ApplyToMembers = true)]
class PayItem {
    public float pointPrice;
    public int pointBase;
    public string pointItem;
    public int pointId;
    public string pointBonus;
    public int pointSumm;
    public string pointImage;
    public string pointCurrency;
    public string externPoint;

    public PayItem() {

    }

    public override string ToString() {
        return string.Format("PointPrice: {0}, PointBase: {1}, PointItem: {2}, PointId: {3}, PointBonus: {4}, PointSumm: {5}, PointImage: {6}, PointCurrency: {7}, ExternPoint: {8}",
            pointPrice, pointBase, pointItem, pointId, pointBonus, pointSumm, pointImage, pointCurrency, externPoint);
    }
}
