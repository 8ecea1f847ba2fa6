/*
 * Tracks a stamina counter that refills one point every 300 seconds up to max, and reads and
 * writes it as JSON. Use spends points and restarts the refill timers, Update credits the points
 * whose times have passed, and Parse and Write convert the fields to and from JSON, with times
 * kept as strings that carry a UTC offset.
 */
using System;

public class dmStamina : JsonTool.IJsonConvetable
{
	public int	current = 0;
	public int	max = 0;
	public DateTime? recover;
	public DateTime? recoverAll;

	//--------------------------------------------
	public dmStamina()
	{
	}

	public void CopyFrom(dmStamina stamina)
	{
		current		= stamina.current;
		max			= stamina.max;
		recover		= stamina.recover;
		recoverAll	= stamina.recoverAll;
	}

	/// <summary>
	/// スタミナを消費する
	/// </summary>
	public bool Use(int value)
	{
		// Spending zero or a negative amount succeeds without change; too little stamina returns
		// false and leaves every field as it was.
		if (value <= 0)
		{
			return true;
		}
		if (current < value)
		{
			return false;
		}
		current -= value;
		if (current < max)
		{
			// recover is the next one-point refill. recoverAll is 300 s per point below max, e.g.
			// 3 below max gives 15 minutes.
			recover		= DateTime.Now + TimeSpan.FromSeconds(300);
			recoverAll	= DateTime.Now + TimeSpan.FromSeconds(300 * (max - current));
		}
		return true;
	}

	/// <summary>
	/// 更新
	/// </summary>
	public void	Update()
	{
		if (recover != null)
		{
			DateTime now = DateTime.Now;
			DateTime next = recover.Value;
			// Catches up on every refill missed since recover, e.g. current 2, max 5 and recover
			// 12 minutes ago grants points for recover, recover plus 5 and recover plus 10
			// minutes, then stops at 5 and clears recover. recoverAll is not updated here.
			while (now >= next)
			{
				next += TimeSpan.FromSeconds(300);
				++current;
				if (current >= max)
				{
					current = max;
					break;
				}
			}
			if (current >= max)
			{
				current = max;
				recover = null;
			}
			else
			{
				recover = next;
			}
		}
	}

	//--------------------------------------------
	public bool Parse(JSONObject json)
	{
		// Accepts the stamina object itself or one wrapped in up to two "stamina" fields; the
		// first failing check returns false, and fields already read keep their new values.
		if (json.IsObject == false)
		{
			return	JsonTool.Log("must be object", false);
		}

		if (json.HasField("stamina") == true)
		{
			json	= json["stamina"];
			if (json.IsObject == false)
			{
				return	JsonTool.Log("must be object", false);
			}
		}

		// 再帰的
		if (json.IsObject && json.HasField("stamina"))
		{
			json	= json["stamina"];
			if (json.IsObject == false)
			{
				return	JsonTool.Log("must be object", false);
			}
		}

		if (json.HasField("current") == false)
		{
			return	JsonTool.Log("not found:current", false);
		}

		if (json.HasField("max") == false)
		{
			return	JsonTool.Log("not found:max", false);
		}

		if (json.GetField(ref current, "current") == false)
		{
			return	JsonTool.Log("current", false);
		}

		if (json.GetField(ref max, "max") == false)
		{
			return	JsonTool.Log("max", false);
		}

		// A missing or null time clears the stored value, which matches Write leaving null times
		// out.
		recover = null;
		if (json.HasField("recover") == true)
		{
			JSONObject j = json["recover"];
			if (j.IsNull == false)
			{
				if (j.IsString == false)
				{
					return	JsonTool.Log("recover", false);
				}
				DateTime	d;
				if (TimeFormatter.TryParse(j.str, out d) == false)
				{
					return	JsonTool.Log("recover: " + j.str, false);
				}
				recover = d;
			}
		}

		recoverAll = null;
		if (json.HasField("recoverAll") == true)
		{
			JSONObject j = json["recoverAll"];
			if (j.IsNull == false)
			{
				if (j.IsString == false)
				{
					return	JsonTool.Log("recoverAll", false);
				}
				DateTime	d;
				if (TimeFormatter.TryParse(j.str, out d) == false)
				{
					return	JsonTool.Log("recoverAll: " + j.str, false);
				}
				recoverAll = d;
			}
		}

		return true;
	}

	public void Write(JsonTool.Writer writer)
	{
		writer.BeginObject();

		writer.Write("current", current);
		writer.Write("max", max);
		// The zzz specifier appends the local UTC offset, such as +09:00, to the string.
		if (recover != null)
		{
			writer.Write("recover", recover.Value.ToString("yyyy-MM-ddTHH:mm:sszzz"));	// ISO 8601
		}
		if (recoverAll != null)
		{
			writer.Write("recoverAll", recoverAll.Value.ToString("yyyy-MM-ddTHH:mm:sszzz"));	// ISO 8601
		}

		writer.EndObject();
	}
}
