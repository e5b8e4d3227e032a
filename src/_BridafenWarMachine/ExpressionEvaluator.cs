/*
 * Evaluates a formula string by recursive descent, one method per precedence level. Execute resets
 * the cursor and variable map, then ParseSum calls ParseProduct, which calls ParsePower, which
 * calls ParseAtom. Each level consumes characters through Accept, which skips spaces first.
 * Because the text, cursor and variables live in fields, one instance evaluates one formula at a
 * time. Leftover text, an unknown name or a missing parenthesis throws FormatException.
 */
using System.Collections.Generic;

/**
 * Evaluates the formulas of the game settings ("(LVL + 1) * DIST ^ 2") in fixed point, with named variables:
 * + - * / ^, parentheses, and the functions floor and sqrt.
 * */
public class CExpressionEvaluator
{
	string m_text;
	int m_pos;
	Dictionary<string, Fixed32> m_vars;

	public Fixed32 Execute(string formula, Dictionary<string, Fixed32> variables)
	{
		m_text = formula;
		m_pos = 0;
		m_vars = variables;
		// ParseSum stops at the first character that no level accepts, and the check below turns
		// leftovers such as the ')' in "2)" into an error.
		Fixed32 result = ParseSum();
		SkipSpaces();
		if (m_pos < m_text.Length)
		{
			throw new System.FormatException("Unexpected '" + m_text[m_pos] + "' in formula " + formula);
		}
		return result;
	}

	void SkipSpaces()
	{
		while (m_pos < m_text.Length && char.IsWhiteSpace(m_text[m_pos]))
		{
			++m_pos;
		}
	}

	bool Accept(char c)
	{
		SkipSpaces();
		if (m_pos < m_text.Length && m_text[m_pos] == c)
		{
			++m_pos;
			return true;
		}
		return false;
	}

	Fixed32 ParseSum()
	{
		Fixed32 value = ParseProduct();
		while (true)
		{
			if (Accept('+')) value = value + ParseProduct();
			else if (Accept('-')) value = value - ParseProduct();
			else return value;
		}
	}

	Fixed32 ParseProduct()
	{
		Fixed32 value = ParsePower();
		while (true)
		{
			if (Accept('*')) value = value * ParsePower();
			else if (Accept('/')) value = value / ParsePower();
			else return value;
		}
	}

	Fixed32 ParsePower()
	{
		Fixed32 value = ParseAtom();
		if (Accept('^'))
		{
			// The recursion makes this right associative, so 2 ^ 3 ^ 2 is 2 ^ 9, which is 512, not
			// 64.
			return Pow(value, ParsePower());
		}
		return value;
	}

	Fixed32 ParseAtom()
	{
		if (Accept('('))
		{
			Fixed32 inner = ParseSum();
			Expect(')');
			return inner;
		}

		SkipSpaces();
		int start = m_pos;
		// A run of digits and dots is taken as one token, so "1.2.3" reaches FixedPoint.Parse
		// whole.
		if (m_pos < m_text.Length && (char.IsDigit(m_text[m_pos]) || m_text[m_pos] == '.'))
		{
			while (m_pos < m_text.Length && (char.IsDigit(m_text[m_pos]) || m_text[m_pos] == '.'))
			{
				++m_pos;
			}
			return FixedPoint.Parse(m_text.Substring(start, m_pos - start));
		}

		// A token that starts with a digit is already taken by the number branch above, so a name
		// here starts with a letter or an underscore.
		while (m_pos < m_text.Length && (char.IsLetterOrDigit(m_text[m_pos]) || m_text[m_pos] == '_'))
		{
			++m_pos;
		}
		string name = m_text.Substring(start, m_pos - start);
		if (name.Length == 0)
		{
			throw new System.FormatException("Value expected at " + m_pos + " in formula " + m_text);
		}

		// A name followed by '(' is a function call whose argument is a full sum, as in floor(LVL
		// / 2).
		if (Accept('('))
		{
			Fixed32 arg = ParseSum();
			Expect(')');
			return Call(name, arg);
		}

		Fixed32 var;
		if (m_vars != null && m_vars.TryGetValue(name, out var))
		{
			return var;
		}
		throw new System.FormatException("Unknown variable " + name + " in formula " + m_text);
	}

	void Expect(char c)
	{
		if (!Accept(c))
		{
			throw new System.FormatException("'" + c + "' expected at " + m_pos + " in formula " + m_text);
		}
	}

	Fixed32 Call(string name, Fixed32 arg)
	{
		switch (name)
		{
			case "floor": return FixedPoint.FromInt(arg.ToInt());
			case "sqrt": return FixedPoint.Sqrt(arg);
		}
		throw new System.FormatException("Unknown function " + name + " in formula " + m_text);
	}

	/** Whole powers are multiplied out (the same on every device); others go through double. */
	static Fixed32 Pow(Fixed32 value, Fixed32 exponent)
	{
		// The exponent counts as whole when it survives a round trip through int, so 3 ^ 2
		// multiplies 1 by 3 twice to give 9, 2 ^ -2 gives 1 / 4, and an exponent of 0 gives One.
		if (exponent == FixedPoint.FromInt(exponent.ToInt()))
		{
			int n = exponent.ToInt();
			Fixed32 result = FixedPoint.One;
			for (int i = 0; i < System.Math.Abs(n); ++i)
			{
				result = result * value;
			}
			return n < 0 ? FixedPoint.One / result : result;
		}
		return (Fixed32)System.Math.Pow(value.ToDouble(), exponent.ToDouble());
	}
}
