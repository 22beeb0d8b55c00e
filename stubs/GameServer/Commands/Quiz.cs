// Stand-in for the game server's quiz.* commands over the quiz bank shipped in Assets/QuizData/QUIZBANK.xml.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;

namespace GameServer
{
	static class QuizCommands
	{
		static List<Dictionary<string, object>> bank;
		static readonly string[] Keys = { "quiz_id", "grp_id", "genre", "type", "kind", "difficult", "text1", "text2", "text3", "text4", "text5", "text6", "text7", "text8" };

		static List<Dictionary<string, object>> Bank(Call c)
		{
			if (bank != null) return bank;
			var doc = new XmlDocument();
			doc.Load(Path.Combine(c.Server.Cdn.Root, "QuizData", "QUIZBANK.xml"));
			var list = new List<Dictionary<string, object>>();
			foreach (XmlNode n in doc.SelectNodes("quizdata/quiz"))
			{
				var q = Keys.ToDictionary(k => k, k => (object)(n.SelectSingleNode(k)?.InnerText ?? (k.StartsWith("text") ? "" : "0")));
				var answers = n.SelectNodes("answer").Cast<XmlNode>().Select(a => (object)a.InnerText).ToList();
				q["answer"] = answers.Count == 1 ? answers[0] : answers;
				var dist = n.SelectNodes("disttext").Cast<XmlNode>().Select(a => (object)a.InnerText).ToList();
				if (dist.Count > 0) q["disttext"] = dist.Count == 1 ? dist[0] : dist;
				if (n.SelectSingleNode("opt") != null) q["opt"] = n.SelectSingleNode("opt").InnerText;
				list.Add(q);
			}
			return bank = list;
		}

		static Dictionary<string, object> Answer(List<Dictionary<string, object>> quizzes) => new Dictionary<string, object>
		{
			["quiz"] = new Dictionary<string, object> { ["num"] = (long)quizzes.Count, ["quiz"] = quizzes.Count == 1 ? quizzes[0] : (object)quizzes.ToList<object>() },
		};

		[Command("quiz.GetQuiz")]
		static object GetQuiz(Call c)
		{
			var p = c.NeedPlayer();
			long genre = c.Long("genre"), difficulty = c.Long("difficulty"), num = Math.Max(0, c.Long("num"));
			var all = Bank(c);
			var pool = all.Where(q => genre == 0 || Convert.ToInt64(q["genre"]) == genre).ToList();
			if (pool.Count == 0) pool = all;
			if (pool.Any(q => Convert.ToInt64(q["difficult"]) == difficulty)) pool = pool.Where(q => Convert.ToInt64(q["difficult"]) == difficulty).ToList();
			long next = p.Extra.TryGetValue("quiz_next", out var o) ? (long)o : 0;
			var picked = new List<Dictionary<string, object>>();
			for (long i = 0; i < num && pool.Count > 0; i++) picked.Add(pool[(int)((next + i) % pool.Count)]);
			p.Extra["quiz_next"] = next + num;
			return Answer(picked);
		}

		[Command("quiz.GetTargetQuiz")]
		static object GetTargetQuiz(Call c)
		{
			c.NeedPlayer();
			string id = c.Long("quiz_id").ToString();
			var q = Bank(c).FirstOrDefault(x => (string)x["quiz_id"] == id) ?? throw new CommandError("400", "QIZ-001", "no quiz " + id);
			return Answer(new List<Dictionary<string, object>> { q });
		}

		[Command("quiz.SendLog")]
		static object SendLog(Call c)
		{
			var p = c.NeedPlayer();
			var ids = c.List("quiz_id");
			string answers = c.Str("answer");
			if (!p.Extra.TryGetValue("quiz_log", out var log)) p.Extra["quiz_log"] = log = new List<object>();
			((List<object>)log).Add(new Dictionary<string, object> { ["quiz_id"] = ids, ["answer"] = answers });
			return null;
		}
	}
}
