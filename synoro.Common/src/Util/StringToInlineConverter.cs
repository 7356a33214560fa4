using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Documents;

namespace Synoro.Products.Common.Util
{

    public class StringToInlineConverter
    {
        const string AttributesFilterPattern = "(\\S+)=[\"']?((?:.(?![\"']?\\s+(?:\\S+)=|[>\"']))+.)[\"']?";

        public FrameworkElement Container { get; set; }
        

        Inline Traverse(string value)
        {
            string[] sections = SplitIntoSections(value);

            // A single section is either one element or plain text; several sections are wrapped
            // in a Span holding one inline per section.
            if (sections.Length.Equals(1))
            {
                string entireToken = sections[0];
                string token;
                int startIndex,

                    endIndex;

                if (GetTokenInfo(entireToken, out token, out startIndex, out endIndex))
                {
                    ///get the name of the token and convert it to the closing counterpart
                    string tagName = GetTagName(token);
                    string tagEndName = GetTagEndName(tagName);

                    // get what lies between the 2 tags so we can put it as a child of the 
                    // tag that we are trying to convert 
                    int firstIndex = token.Length;
                    // An equal token length and span means a self-closed tag, so there is no inner
                    // text; otherwise the inner text is what lies between the opening token and
                    // the close tag.
                    string internalElements = firstIndex.Equals(endIndex - startIndex)
                        ? null /*sibbling or empty tag - don't care :) */
                        : entireToken.Substring(token.Length, entireToken.Length - (token.Length + tagEndName.Length));

                    ///now take a look at what tag came and do the cooresponding conversions 
                    Inline newInline;
                    switch (tagName)
                    {
                        case "<Bold>":
                            newInline = new Bold(Traverse(internalElements));
                            break;
                        case "<Italic>":
                            newInline = new Italic(Traverse(internalElements));
                            break;
                        case "<Underline>":
                            newInline = new Underline(Traverse(internalElements));
                            break;
                        case "<LineBreak/>":
                            newInline = new LineBreak();
                            break;
                        case "<Hyperlink>":
                            {
                                newInline = new Hyperlink(Traverse(internalElements));
                                break;
                            }
                        default:
                            // An unknown tag becomes literal text including its angle brackets.
                            newInline = new Run(entireToken);

                            break;
                    }

                    ///see if we had any attributes with our element. if so handle those 
                    if (token.Length != tagName.Length)
                    {
                        HandleAttributes(newInline, token);
                    }

                    return newInline;
                }
                else
                {
                    return new Run(entireToken);
                }
            }
            else
            {
                var returnedInline = new Span();
                foreach (string section in sections)
                {
                    returnedInline.Inlines.Add(Traverse(section));
                }
                return returnedInline;
            }
        }

        void HandleAttributes(Inline inl, string token)
        {

            ///build a regular expression that will double check our attributes. Say for instance we 
            ///typed in "<LineBreak bob=bobSAgent />", this will NOT be regarded as a token for a linebreak, 
            ///but if we simply search for the first occurance of a space in a token and take the rest as the 
            ///attributes section, we will incorrectly say that this invalid token should yield an inline with
            ///the property and value of "bob=bobSAgent"   



            foreach (Match m in Regex.Matches(token, AttributesFilterPattern))
            {

                ///grad the strings for the two particular attributes
                string property = m.Groups[0].Value.Substring(0, m.Groups[0].Value.IndexOf("="));
                // Skips the property name, "=" and one opening quote, then drops one trailing
                // char, so bold="x" gives x; an unquoted value loses its first and last chars.
                string value = m.Groups[0].Value.Substring(property.Length + 2, m.Groups[0].Value.Length - property.Length - 3);

                ///get a type object off of our new inline so we can test to see what events and props are there 
                Type newInlineType = inl.GetType();

                ///check to see if the token has a property name that _equals_ the current inlines type's property 
                ///if so use that property pair and use a type converter to convert whatever the value is into that object

                PropertyInfo prop = newInlineType.GetProperty(property);
                if (prop != null)
                {
                    // Object-typed properties such as Tag take the raw string without conversion.
                    if (prop.PropertyType == typeof(object))
                    {
                        prop.SetValue(inl, value, null);
                    }
                    else
                    {
                        // A failed conversion leaves the property at its default and carries on
                        // with the next attribute.
                        TypeConverter tc = TypeDescriptor.GetConverter(prop.PropertyType);
                        try
                        {
                            object o = tc.ConvertFrom(value);
                            prop.SetValue(inl, o, null);
                        }
                        catch(Exception exc)
                        {
                            ///something happened in the conversion of doing this NOT using the container,
                            ///we can just ignore it
                        }
                    }
                }
                else
                {
                    ///perhaps its an event instead 
                    EventInfo evnt = newInlineType.GetEvent(property);

                    ///now lets see if the container this Transform is being called from can possibly house 
                    ///this method for a proper event handler...
                    MethodInfo mthod = FindMethod(Container.GetType(), value);
                    // An attribute that is not a property may name an event on the inline;
                    // the handler is the first Container method whose name contains the value.
                    if (evnt != null && mthod != null)
                    {
                        Delegate del = Delegate.CreateDelegate(evnt.EventHandlerType, Container, mthod);
                        evnt.AddEventHandler(inl, del);
                    }
                }
            }
        }


        /// <summary>
        /// Searches declared instance methods on each type before its base, so a derived type's
        /// match wins; matching is by substring, not exact name.
        /// </summary>
        MethodInfo FindMethod(Type type, string val)
        {
            foreach (var m in type.GetMethods(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly | BindingFlags.Public))
            {
                if (m.Name.Contains(val))
                {
                    return m;
                }
            }

            if (type.BaseType != null)
            {
                return FindMethod(type.BaseType, val);
            }
            return null;

        }

        /// <summary>
        /// Finds the first "&lt;...&gt;" in value and, for a non-self-closed tag, the index just
        /// past its matching close tag; returns false when no tag or no matching close exists.
        /// </summary>
        bool GetTokenInfo(string value, out string token, out int startIndex, out int endIndex)
        {
            token = null;
            endIndex  = -1;
                    
            //find the start of the first occur of "<"
            startIndex = value.IndexOf("<");

            //find the end of the first occur of ">" - this should just be the first (relative) end token
            var firstRelativeEnd = value.IndexOf(">", Math.Max(startIndex, 0));

            //did we not find either? return. 
            if (startIndex < 0)
                return false;

            // A "<" with no ">" after it means the text is treated as plain; a ">" before the
            // "<" is ignored.
            if (firstRelativeEnd < 0)
                return false;

            //otherwise we have found the first tag and its end tag
            token = value.Substring(startIndex, firstRelativeEnd - startIndex + 1);

            ///did we find a self closed tag? We don't need to find an end tag 
            if (token.EndsWith("/>"))
            {
                endIndex = startIndex + token.Length;
                return true;
            }

            ///otherwise search for an end and return false if couldn't find one 
            string relativeEndName = GetTagEndName(token);

      
            int openTagBalance = 0;
            int openTagIndex = -1;
            int closeTagIndex = -1;
            int searchIndex = 0;

            // Counts nested copies of the exact opening token against the close tag, so
            // "<Bold>a<Bold>b</Bold></Bold>" ends after the outer close; a close found before any
            // open returns false.
            do
            {
                ///version of checking to make sure that we have closing tags for what we start.
                openTagIndex = value.IndexOf(token, searchIndex);
                closeTagIndex = value.IndexOf(relativeEndName, searchIndex);

                // When no close tag remains, closeTagIndex is -1, so an open tag alone never
                // raises the balance and the loop ends in false.
                if (openTagIndex >= 0 && openTagIndex < closeTagIndex)
                {
                    openTagBalance++;
                    searchIndex = (openTagIndex + token.Length);
                }
                else if (closeTagIndex >= 0 && openTagBalance > 0)
                {
                    openTagBalance--;
                    searchIndex = (closeTagIndex + relativeEndName.Length);
                }
                else
                {
                    return false;
                }
                
            } while (openTagBalance > 0);



            

            // searchIndex now sits one past the final matching close tag, so startIndex..endIndex
            // spans the whole element.
            endIndex = searchIndex;
            return true;

        }

        /// <summary>
        /// "&lt;Bold&gt;" gives "&lt;/Bold&gt;"; attributes are stripped first by GetTagName.
        /// </summary>
        string GetTagEndName(string entireTokenTag)
        {
            //take the whole opening tag and insert a "/" after its first character 
            return GetTagName(entireTokenTag).Insert(1, "/");
        }


        string GetTagName(string entireTokenTag)
        {

            //get the first space if there was one
            int startIndex = entireTokenTag.IndexOf(" ");

            //if there was no space, just return the whole thing back. 
            if (!entireTokenTag.Contains(" "))
                return entireTokenTag;

            //otherwise remove everything post and including that space
            return entireTokenTag.Remove(entireTokenTag.IndexOf(" "), entireTokenTag.Length - entireTokenTag.IndexOf(" ") - 1);
        }


        /// <summary>
        /// Splits text into alternating plain runs and whole tagged elements, e.g.
        /// "a&lt;Bold&gt;b&lt;/Bold&gt;c" gives "a", "&lt;Bold&gt;b&lt;/Bold&gt;", "c".
        /// </summary>
        string[] SplitIntoSections(string value)
        {
            //ok, so my approach is simple - call me lazy, but i'm simply going to iterate over the whole 
            //string, checking if we have a "<" or not. If so, find the relative ">" and take that whole piece
            //as one combined string. 
            List<string> useableTokens = new List<string>(); 
            while (!string.IsNullOrEmpty(value))
            {
                //check to see if we can call this a token 
                string token;
                int startIndex, endIndex;
               
                //is this a token? check our quick and ever so dirty GetInfo method 
                if(GetTokenInfo(value, out token, out startIndex, out endIndex))
                {
                    //check to see if we are at a state where we have a pre-token value (word) 
                    if (startIndex > 0)
                    {
                        useableTokens.Add(value.Substring(0, startIndex));
                    }


                    //add the current token
                    useableTokens.Add(value.Substring(startIndex, endIndex - startIndex));

                    //and truncate the current section of the string, to get us off for a new run
                    value = value.Substring(endIndex);

                    // value is shortened past the element each pass, so the loop always moves
                    // forward.
                    continue;
                }
                else
                {
                    ///otherwise this is a section that probably wasn't explicitly tagged - its "tag-less" so we 
                    ///can simply send in its entirety. Add it back to the list and set our value to null. 
                    useableTokens.Add(value);
                    value = null;
                }


            }
            return useableTokens.ToArray();

        }


        /// <summary>
        /// Line breaks in the source are dropped, so only &lt;LineBreak/&gt; produces a break.
        /// </summary>
        public Inline Transform(string text)
        {
            //ok, the plan is to just check for tokens in a string by going character by character and see if we can find some words or the beginning of tags...
            text = text.Replace("\n", "").Replace("\r", "");

            return Traverse(text);
        }



    }
}
