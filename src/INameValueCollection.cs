/*
 * Read access to named values of a node, through typed getters for bool, numeric, date and string
 * data, some taking a defaultValue argument. GetInt and GetString also have overloads that take no
 * name. GetChild and GetChilds return collections of this same interface, so callers can walk
 * nested data level by level.
 */
using UnityEngine;
using System;

public interface INameValueCollection
{
	string Name{
		get;
	}

	bool IsNull(string name);
	bool GetBool(string name);
	bool GetBool(string name, bool defaultValue);
	int GetInt();
	int GetInt(string name);
	int GetInt(string name, int defaultValue);
	long GetLong(string name); 
	long GetLong(string name, long defaultValue);	
	decimal GetDecimal(string name);
	float GetFloat(string name);
	float GetFloat(string name, float defaultValue);
	double GetDouble(string name); 
	double GetDouble(string name, double defaultValue);
	DateTime GetDateTime(string name);
	DateTime GetDateTime(string name, DateTime defaultValue);
	string GetString();
	string GetString(string name);
	string GetString(string name, string defaultValue);
	INameValueCollection GetChild(string sClildName);
	System.Collections.Generic.List<INameValueCollection> GetChilds();
}
