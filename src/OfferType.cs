/// <summary>
/// Offer labels None 0, MostPopular 1 and BestPrice 2.
/// </summary>
enum OfferType
{
	None,
	MostPopular,
	BestPrice
}
