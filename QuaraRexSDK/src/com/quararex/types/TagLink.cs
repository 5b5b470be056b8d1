using System;
using System.Linq;
using System.Text;
using com.quararex.types.collections;
using com.quararex.types.primitives;

namespace com.quararex.types
{
    /// <summary>
    /// A vocabulary and term pair, written as "vocabulary:term" by ToString and read by fromString.
    /// </summary>
    public class TagLink
    {
        public String vocabulary;
        public String vocabularyTerm;

        public TagLink() { }

        public TagLink(String vocabulary, String term)
        {
            this.vocabulary = vocabulary;
            this.vocabularyTerm = term;
        }

        /// <summary>
        /// Both parts are compared case-insensitively. Two nulls match each other, but null never
        /// matches a non-null part. This method does not override Equals or GetHashCode, so
        /// collections and dictionaries will not use it.
        /// </summary>
        public Boolean equals(Object value)
        {
            if (value == null)
                return false;
            if (!(value is TagLink))
                return false;
            
            TagLink otherLink = (TagLink)value;

            // if other vocabulary is null, true only if this vocabulary is null
            if (otherLink.vocabulary == null)
            {
                if (this.vocabulary == null)
                {
                    // vocab terms match?
                    // null vocabterm checks
                    if (otherLink.vocabularyTerm == null)
                    {
                        // this is also null
                        if (this.vocabularyTerm == null)
                        {
                            // match
                            return true;
                        }
                        // other is null, this is not: not match
                        return false;
                    }
                    // might be a match, need to check the strings
                    return string.Compare(otherLink.vocabularyTerm, this.vocabularyTerm, true) == 0;
                }
                // not match
                return false;
            }

            // this is null?
            if (this.vocabulary != null)
            {
                // the vocabularyNames match?
                int result = string.Compare(otherLink.vocabulary, this.vocabulary, true);
                if (result != 0)
                {
                    // not match
                    return false;
                }

                // vocab terms match?
                // null vocabterm checks
                if (otherLink.vocabularyTerm == null)
                {
                    // this is also null
                    if (this.vocabularyTerm == null)
                    {
                        // match
                        return true;
                    }
                    // other is null, this is not: not match
                    return false;
                }
                // might be a match, need to check the strings
                return string.Compare(otherLink.vocabularyTerm, this.vocabularyTerm, true) == 0;
            }
            // not match
            return false;
        }

        /// <summary>
        /// Builds a temporary link so the same null and case rules apply.
        /// </summary>
        public Boolean equals(string vocabularyName, string vocabularyTermName)
        {
            TagLink link = new TagLink(vocabularyName, vocabularyTermName);
            return equals(link);
        }

        public ValueCollection toValueCollection()
        {
        	ValueCollection jsonVC = new ValueCollection();

            // These keys are the field names of the produced row, and renaming them changes its
            // serialized form.
            jsonVC.Add("vocabulary", new StringPrimitive(this.vocabulary));
            jsonVC.Add("vocabularyTerm", new StringPrimitive(this.vocabularyTerm));

            return jsonVC;
        }

        public override string ToString()
        {
            // A null vocabulary or term adds nothing, so a link with both parts null prints ":".
            StringBuilder ret = new StringBuilder(vocabulary);
            ret.Append(":");
            ret.Append(vocabularyTerm);
            return ret.ToString();
        }

        /// <summary>
        /// Parses "vocabulary:term" and trims both parts. A null tag throws from Split.
        /// </summary>
        public static TagLink fromString(string tag)
        {
            // Splits at the first colon only, so "a:b:c" gives vocabulary "a" and term "b:c".
            string[] tagTokens = tag.Split(":".ToCharArray(), 2);
            if (tagTokens.Length == 1)
            {
                if (tag.Contains(":"))
                {
                    // We had a non-null vocabulary with an empty vocabTerm
                    return new TagLink(tagTokens[0].Trim(), "???");
                }
                else
                {
                    // Input with no colon at all is rejected.
                    throw new Exception("Invalid Tag Link");
                }
            }
            else
            {
                return new TagLink(tagTokens[0].Trim(), tagTokens[1].Trim());
            }
        }
    }
}
