/*
 * Holds localized texts keyed by decimal id strings and assembles messages from them. Loaders call
 * addTemplate into a staging dictionary and then completeAddTemplates, which publishes it under a
 * lock. Lookups take the same lock, so readers see either the old set or the new one, whole. A
 * template is either a plain string or a string array whose gaps are filled in order from a
 * parameter list. That list and its cursor live in fields set by each build call, so nested
 * expansion shares one cursor, and so do builds running on the same instance.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using System.Text;

class MessageTemplatesStorage
{
    public const string PARAMETRES_DIVIDER = "{>>}";
    const string REFERENCE_TO_DATA = "{?}";
    const string TEMPLATE_PARAMETRES_DIVIDER = "{><}";

    public enum StringType { 
        InfluencesTitle = 1,
        ItemsTitle = 11,
        InfluencesDescription = 19, 
        ItemsDescription = 29,
        ItemsRarityTitle =38};
    /// <summary>
    /// Index of the next parameter to consume; it is set at the start of each build and advanced as
    /// gaps are filled.
    /// </summary>
    int _paramsIndex = 0;

    /// <summary>
    /// Published set that lookups read; completeAddTemplates replaces it as a whole.
    /// </summary>
    Dictionary<string, object> _templates = new Dictionary<string, object>();
    /// <summary>
    /// Staging set for the load in progress. It is null after publishing until the next addTemplate
    /// recreates it.
    /// </summary>
    Dictionary<string, object> _tempTemplates = new Dictionary<string, object>();
    object _lockObj = new object();

    List<string> _params = new List<string>();

    const uint CLIENT_LOC_OFFSET_MASK = 0x6A000000;
    const uint EVENT_TEXT_OFFSET_MASK = 0x27000000;
    const uint EVENT_IMAGE_OFFSET_MASK = 0x28000000;

    public MessageTemplatesStorage()
    {
    }

    public void clearTemplates()
    {
        _templates.Clear();
    }

    /// <summary>
    /// Maps every key in the list to the same template object. Keys are stored exactly as given,
    /// and a repeated key keeps the last template added.
    /// </summary>
    public void addTemplate(List<string> keys, object template)
    {
        if(_tempTemplates == null)
            _tempTemplates = new Dictionary<string, object>();

        for (int i = 0; i < keys.Count; i++)
        {
			var lowerKey = keys[i];
            _tempTemplates[lowerKey] = template;
        }
    }

    /// <summary>
    /// Must follow the addTemplate calls of a load. Swapping the reference under the lock publishes
    /// the whole set at once, and anything added afterwards goes into a new staging set that stays
    /// hidden until the next call.
    /// </summary>
    public void completeAddTemplates()
    {
        lock (_lockObj)
        {
            _templates = _tempTemplates;
            _tempTemplates = null;
        }
    }

    object templateGetValue(string tId_Sting)
    {
        object value = null;

        lock (_lockObj)
        {
            _templates.TryGetValue(tId_Sting, out value);
        }

        return value;
    }

    /// <summary>
    /// Builds one message from a single id string or a list of ids. List parts are joined with one
    /// space unless the text so far already ends in a space, and no space follows the last part, so
    /// ids whose templates are "Hello" and "world" give "Hello world". Parameters are consumed from
    /// paramsIndex onward across all parts.
    /// </summary>
    public string buildComplexMessage(object templateId, List<string> in_params, int paramsIndex)
    {
        _params = in_params;
        _paramsIndex = paramsIndex;
        string msg = string.Empty;
        if (templateId is List<string>)
        {
            for (int i = 0; i < (templateId as List<string>).Count; i++)
            {
                string tId = (templateId as List<string>)[i];
                appendTemplate(tId, ref msg);
                if(msg.Length-1>=0 && msg[msg.Length - 1] != ' ')
                {
                    if (i + 1 < (templateId as List<string>).Count)
                        msg += ' ';
                }
            }
        }
        else
        {
            appendTemplate((templateId as string), ref msg);
        }

        return msg;
    }

    /// <summary>
    /// Gives the same result as buildComplexMessage, assembled in a pooled StringBuilder that goes
    /// back to the pool after its text is copied out.
    /// </summary>
    public string buildComplexMessageSB(object templateId, List<string> in_params, int paramsIndex)
    {
        _params = in_params;
        _paramsIndex = paramsIndex;

        var msg = ObjectPoolSB.GetObject();
        msg.Capacity = 1024;
        if (templateId is List<string>)
        {
            for (int i = 0; i < (templateId as List<string>).Count; i++)
            {
                string tId = (templateId as List<string>)[i];
                appendTemplateSB(tId, ref msg);
                if (msg.Length - 1 >= 0 && msg[msg.Length - 1] != ' ')
                {
                    if (i + 1 < (templateId as List<string>).Count)
                        msg.Append(' ');
                }
            }
        }
        else
        {
            appendTemplateSB((templateId as string), ref msg);
        }

        var result = msg.ToString();
        
        ObjectPoolSB.Back(msg);
        return result;
    }

    /// <summary>
    /// An id with no template adds nothing. The id must parse as an Int32, because Convert.ToInt32
    /// runs on it and throws otherwise.
    /// </summary>
    public void appendTemplate(string tId_Sting, ref string msg)
    {
        if (!string.IsNullOrEmpty(tId_Sting))
        {
            object template = templateGetValue(tId_Sting);
            if (template != null)
                msg = appendTemplateTo(msg, template, Convert.ToInt32(tId_Sting));
        }
    }

    public void appendTemplateSB(string tId_Sting, ref StringBuilder msg)
    {
        if (!string.IsNullOrEmpty(tId_Sting))
        {
            object template = templateGetValue(tId_Sting);
            if (template != null)
                appendTemplateToSB(ref msg, template, Convert.ToInt32(tId_Sting));
        }
    }

    /// <summary>
    /// Returns empty for the id "-1". It returns the !_id_! marker when the id is missing or maps
    /// to a split string array rather than a plain string.
    /// </summary>
    public string getMessage(string templateId)
    {
        object templObject = templateGetValue(templateId);
        string templString = templObject as string;
        if (templateId == "-1")
            return string.Empty;
        if (string.IsNullOrEmpty(templString))
            return "!_" + templateId + "_!";
        else
            return templString;
    }

    /// <summary>
    /// For a string array, appends each piece followed by the next parameter, then the last piece:
    /// ["You got ", " coins"] with parameter "5" gives "You got 5 coins". When parameters run out
    /// the gaps stay empty, and a null parameter is consumed but adds nothing.
    /// </summary>
    string appendTemplateTo(string msg, object template, int templateId)
    {
        if (template is string[])
        {
            string[] tmp = (template as string[]);
            for (int i = 0; i < tmp.Length - 1; ++i)
            {
                msg += tmp[i];
                if (_params != null && _paramsIndex <= _params.Count - 1)
                {
                    string templateParam = _params[_paramsIndex++];
                    if (templateParam == null)
                        continue;
                    // A parameter containing {?} names another template. The marker is stripped,
                    // the rest is looked up, tabs are removed from a plain string, and the result
                    // is expanded in place with the same cursor, so its own gaps take the
                    // parameters that follow.
                    if (templateParam.IndexOf(REFERENCE_TO_DATA) >= 0)
                    {
                        templateParam = templateParam.Replace(REFERENCE_TO_DATA, string.Empty);
                        object actualTemplValue = templateGetValue(templateParam);

                        if (actualTemplValue != null)
                        {
							if(actualTemplValue != null && actualTemplValue is string)
								actualTemplValue = (actualTemplValue as string).Replace("\t", string.Empty);
                            msg = appendTemplateTo(msg, actualTemplValue, templateId);
                        }
                    }
                    else
                        msg += getBracketsAtReflectionString(templateParam);
                }
            }
            msg += tmp[tmp.Length - 1];
        }
        else if (template is string)
        {
            if (!string.IsNullOrEmpty(template as string))
                msg = msg + template as string;
        }
        
        return msg;
    }

    /// <summary>
    /// Performs the same expansion as appendTemplateTo, appending to the shared StringBuilder
    /// instead of building new strings.
    /// </summary>
    void appendTemplateToSB(ref StringBuilder msg, object template, int templateId)
    {
        if (template is string[])
        {
            string[] tmp = (template as string[]);
            for (int i = 0; i < tmp.Length - 1; ++i)
            {
                msg.Append(tmp[i]);
                if (_params != null && _paramsIndex <= _params.Count - 1)
                {
                    string templateParam = _params[_paramsIndex++];
                    if (templateParam == null)
                        continue;
                    if (templateParam.IndexOf(REFERENCE_TO_DATA) >= 0)
                    {
                        templateParam = templateParam.Replace(REFERENCE_TO_DATA, string.Empty);
                        object actualTemplValue = templateGetValue(templateParam);

                        if (actualTemplValue != null)
                        {
                            if (actualTemplValue != null && actualTemplValue is string)
                                actualTemplValue = (actualTemplValue as string).Replace("\t", string.Empty);
                            appendTemplateToSB(ref msg, actualTemplValue, templateId);
                        }
                    }
                    else
                        msg.Append(getBracketsAtReflectionString(templateParam));
                }
            }
            msg.Append(tmp[tmp.Length - 1]);
        }
        else if (template is string)
        {
            if (!string.IsNullOrEmpty(template as string))
                msg.Append(template as string);
        }
    }

    /// <summary>
    /// Escapes angle brackets in literal parameters, so "&lt;b&gt;" is inserted as
    /// "&amp;lt;b&amp;gt;" rather than as markup.
    /// </summary>
    string getBracketsAtReflectionString(string input)
    {
        if (string.IsNullOrEmpty(input))
            return string.Empty;

        return input.Replace("<", "&lt;").Replace(">", "&gt;");
    }

    /// <summary>
    /// Combines the id with a fixed mask by bitwise OR and looks up the decimal string of the
    /// result. An id below 0x01000000 therefore reaches a different entry through each of the three
    /// getters.
    /// </summary>
    public string getClientMsg(uint clientLocId)
    {
        uint fullLocId = clientLocId | CLIENT_LOC_OFFSET_MASK;
        return getMessage(fullLocId.ToString());
    }

    public string getEventText(uint eventId)
    {
        uint fullEventId = eventId | EVENT_TEXT_OFFSET_MASK;
        return getMessage(fullEventId.ToString());
    }

    public string getEventImage(uint eventId)
    {
        uint fullEventId = eventId | EVENT_IMAGE_OFFSET_MASK;
        return getMessage(fullEventId.ToString());
    }
}
