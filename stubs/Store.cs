// Stand-in of the in-app store (billing) plug-in: no store is reached and nothing is paid.
// It answers unpaid. Only a test's own call to AnswerPaid makes it report a purchase done,
// the way the plug-in reports one: PlayerPrefs "log" starting with "done" and holding the product id.
using UnityEngine;

public static class Store
{
	static bool paid;

	public static void AnswerPaid (bool answer) => paid = answer;

	public static void Buy (string productId)
	{
		if (paid) {
			PlayerPrefs.SetString("log", "done " + productId);
		}
	}
}
