/*
 * Stack of form types stored in an int-keyed dictionary, where keys 0..count−1 are slots from
 * bottom to top. Besides push and pop, it can insert after a given slot, remove a matching entry
 * by shifting later ones down, and peek while skipping ignored types. Lookups that find nothing
 * return FormType.None.
 */
using System.Collections.Generic;

internal class FormStack
{
	private int count;
	private Dictionary<int, FormType> items = new Dictionary<int, FormType>();

	public FormStack()
	{
	}

	public int Count
	{
		get { return count; }
	}

	public void Clear()
	{
		items.Clear();
		count = 0;
	}

	public void Push(FormType item)
	{
		items[count] = item;
		count++;
	}

	/// <summary>
	/// The index is clamped to the top slot and entries above it shift up one. For [A,B,C],
	/// PushAfter(X,0) gives [A,X,B,C]. On an empty stack the index becomes −1, so X lands in slot
	/// 0.
	/// </summary>
	public void PushAfter(FormType item, int index)
	{
		int last = count;
		if (index >= last)
		{
			index = last - 1;
		}

		for (; index + 1 < last; last--)
		{
			items[last] = items[last - 1];
		}

		items[index + 1] = item;
		count++;
	}

	/// <summary>
	/// Returns FormType.None when empty, leaving count unchanged.
	/// </summary>
	public FormType Pop()
	{
		if (items.Count > 0)
		{
			count--;
			FormType item = items[count];
			items.Remove(count);
			return item;
		}

		return FormType.None;
	}

	public FormType Peek()
	{
		if (count > 0)
		{
			FormType item = items[count - 1];
			return item;
		}

		return FormType.None;
	}

	/// <summary>
	/// Scans from the top down and returns the first entry that is not the ignored type.
	/// </summary>
	public FormType Peek(FormType ignor)
	{
		for (int i = count - 1; i >= 0; i--)
		{
			FormType item = items[i];
			if (item != ignor)
			{
				return item;
			}
		}

		return FormType.None;
	}

	public FormType Peek(FormType[] ignors)
	{
		for (int i = count - 1; i >= 0; i--)
		{
			FormType item = items[i];
			bool ignored = false;

			for (int j = 0; j < ignors.Length; j++)
			{
				if (ignors[j] == item)
				{
					ignored = true;
					break;
				}
			}

			if (!ignored)
			{
				return item;
			}
		}

		return FormType.None;
	}

	public FormType PeekAt(int index)
	{
		if (count > index)
		{
			FormType item = items[index];
			return item;
		}

		return FormType.None;
	}

	/// <summary>
	/// Removes one matching entry, then shifts the later slots down and deletes the duplicated top
	/// key. For [A,B,C], removing B leaves slot 1 = C, deletes key 2, and gives [A,C].
	/// </summary>
	public void Remove(FormType item)
	{
		int foundIndex = -1;

		foreach (int key in items.Keys)
		{
			if (EqualityComparer<FormType>.Default.Equals(items[key], item))
			{
				foundIndex = key;
				break;
			}
		}

		if (foundIndex != -1)
		{
			items.Remove(foundIndex);
			count--;

			for (; count > foundIndex; foundIndex++)
			{
				items[foundIndex] = items[foundIndex + 1];
			}

			items.Remove(count);
		}
	}

	/// <summary>
	/// Only checks whether the type is present; position is ignored.
	/// </summary>
	public bool Contains(FormType item)
	{
		foreach (int key in items.Keys)
		{
			if (EqualityComparer<FormType>.Default.Equals(items[key], item))
			{
				return true;
			}
		}

		return false;
	}
}
