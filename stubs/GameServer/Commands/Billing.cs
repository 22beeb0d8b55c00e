// Stand-in for the game server's billing.* commands: the gem products, the age gate, nonces and receipt checks before gems are granted, the charge history.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using MiniJSON;

namespace GameServer
{
	public partial class PlayerState
	{
		public int Age = -1;
		public readonly Dictionary<string, Dictionary<string, object>> Nonces = new Dictionary<string, Dictionary<string, object>>();
		public readonly List<Dictionary<string, object>> Charges = new List<Dictionary<string, object>>();
	}

	static class BillingCommands
	{
		public sealed class Product { public long Id, Gems, GemsFree, Limit; public string Sku, Name; public double Price; }

		public static readonly Product[] Products =
		{
			new Product { Id = 1, Sku = "gem_100", Name = "100 gems", Price = 120, Gems = 100 },
			new Product { Id = 2, Sku = "gem_550", Name = "550 gems", Price = 600, Gems = 500, GemsFree = 50 },
			new Product { Id = 3, Sku = "gem_first", Name = "First purchase pack", Price = 120, Gems = 300, Limit = 1 },
		};

		static readonly (int age, string title, string description, double monthly)[] AgeBands =
		{
			(15, "Under 16", "up to 5,000 yen a month", 5000), (19, "16 to 19", "up to 10,000 yen a month", 10000), (20, "20 or over", "no limit", double.MaxValue),
		};

		static Dictionary<string, object> Error(int code, string message) => new Dictionary<string, object>
		{
			["error"] = new Dictionary<string, object> { ["error_code"] = (long)code, ["error_message"] = message, ["debug_message"] = message },
		};

		static int Bought(PlayerState p, Product g) => p.Charges.Count(x => (long)x["purchase_id"] == g.Id);
		static double MonthTotal(PlayerState p, DateTime now) => p.Charges.Where(x => ((DateTime)x["time"]).ToString("yyyyMM") == now.ToString("yyyyMM")).Sum(x => (double)x["price"]);

		[Command("billing.GetPurchases")]
		static object GetPurchases(Call c)
		{
			var p = c.NeedPlayer();
			var now = DateTime.Now;
			return new Dictionary<string, object>
			{
				["is_enabled"] = true,
				["purchases"] = Products.Select(g => (object)new Dictionary<string, object>
				{
					["purchase_id"] = g.Id, ["product_id"] = g.Sku, ["name"] = g.Name, ["description"] = g.Gems + g.GemsFree + " gems",
					["rest_num"] = g.Limit > 0 ? g.Limit - Bought(p, g) : 99L, ["thumbnail"] = "shop_gem" + g.Id,
					["start_time"] = PlayerState.Date(now.AddDays(-1)), ["end_time"] = PlayerState.Date(now.AddYears(5)),
				}).ToList(),
			};
		}

		[Command("billing.SetUserAge")]
		static object SetUserAge(Call c)
		{
			var p = c.NeedPlayer();
			int age = c.Int("age", -1);
			if (age < 0 || age > 150) return Error(306, "invalid age");
			p.Age = age;
			return new Dictionary<string, object> { ["age"] = (long)age };
		}

		[Command("billing.Regist")]
		static object Regist(Call c)
		{
			var p = c.NeedPlayer();
			var g = Products.FirstOrDefault(x => x.Id == c.Long("purchase_id"));
			if (g == null) return Error(301, "no such product");
			if (Math.Abs(double.Parse(c.Str("price"), CultureInfo.InvariantCulture) - g.Price) > 0.001) return Error(303, "the price does not match");
			if (g.Limit > 0 && Bought(p, g) >= g.Limit) return Error(302, "this product has reached its purchase limit");
			if (p.Age < 0)
				return new Dictionary<string, object>(Error(304, "please enter your age"))
				{
					["limit"] = AgeBands.ToDictionary(b => b.age.ToString(), b => (object)new Dictionary<string, object> { ["title"] = b.title, ["description"] = b.description }),
				};
			var band = AgeBands.First(b => p.Age <= b.age || b.age == AgeBands[AgeBands.Length - 1].age);
			if (MonthTotal(p, DateTime.Now) + g.Price > band.monthly) return Error(305, "the monthly spending limit for your age is reached");
			string nonce = ServerState.NewKey();
			p.Nonces[nonce] = new Dictionary<string, object> { ["purchase_id"] = g.Id, ["price"] = g.Price, ["currency"] = c.Str("currency"), ["used"] = false };
			return new Dictionary<string, object> { ["billing_state"] = new Dictionary<string, object> { ["nonce"] = nonce } };
		}

		[Command("billing.Complete")]
		static object Complete(Call c)
		{
			var p = c.NeedPlayer();
			var receipt = Json.Deserialize(c.Str("receipt")) as Dictionary<string, object>;
			var order = receipt != null ? Json.Deserialize(receipt.TryGetValue("receipt", out var r) ? r as string ?? "" : "") as Dictionary<string, object> : null;
			var payload = order != null && order.TryGetValue("developerPayload", out var d) ? Json.Deserialize(d as string ?? "") as Dictionary<string, object> : null;
			if (payload == null || !payload.TryGetValue("nonce", out var n)) return Error(307, "the receipt could not be verified");
			if (!p.Nonces.TryGetValue(n + "", out var pending)) return Error(308, "the receipt nonce was not issued");
			if ((bool)pending["used"]) return Error(309, "this receipt has already been used");
			var g = Products.First(x => x.Id == (long)pending["purchase_id"]);
			if (!order.TryGetValue("productId", out var sku) || sku as string != g.Sku) return Error(307, "the receipt is for another product");
			pending["used"] = true;
			p.StoneBuy += g.Gems;
			p.StoneFree += g.GemsFree;
			p.Charges.Insert(0, new Dictionary<string, object>
			{
				["purchase_id"] = g.Id, ["time"] = DateTime.Now, ["price"] = g.Price, ["gems"] = g.Gems, ["gems_free"] = g.GemsFree,
				["after"] = p.StoneBuy, ["after_free"] = p.StoneFree,
			});
			return new Dictionary<string, object>
			{
				["purchases"] = new List<object> { new Dictionary<string, object> { ["purchase_id"] = g.Id, ["name"] = g.Name } }, ["already_finished"] = 0L,
				["user_data"] = p.UserData(),
			};
		}

		[Command("billing.GetChargeHistory")]
		static object GetChargeHistory(Call c)
		{
			const int perPage = 10;
			var p = c.NeedPlayer();
			string month = new string(c.Str("month").Where(char.IsDigit).ToArray());
			var list = p.Charges.Where(x => month.Length < 6 || ((DateTime)x["time"]).ToString("yyyyMM") == month.Substring(0, 6)).ToList();
			int max = Math.Max(1, (list.Count + perPage - 1) / perPage), page = Math.Clamp(c.Int("page"), 1, max);
			return new Dictionary<string, object>
			{
				["page"] = (long)page, ["page_max"] = (long)max,
				["history"] = list.Skip((page - 1) * perPage).Take(perPage).Select(x => (object)new Dictionary<string, object>
				{
					["name"] = Products.First(g => g.Id == (long)x["purchase_id"]).Name, ["price"] = x["price"], ["order_date"] = PlayerState.Date((DateTime)x["time"]),
					["order_add_vm_amounts"] = x["gems"], ["order_vm_amounts"] = x["after"], ["order_add_vm_amounts_free"] = x["gems_free"], ["order_vm_amounts_free"] = x["after_free"],
				}).ToList(),
			};
		}
	}
}
