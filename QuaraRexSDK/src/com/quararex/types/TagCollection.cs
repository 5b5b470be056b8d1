/*
 * Holds an ordered list of vocabulary:term tag links and converts it to and from a
 * semicolon-separated string, an XML attribute and a JSON array. Lookup, removal and the
 * deduplicating add methods all go through indexOf, which relies on TagLink.equals, so two links
 * that differ only in letter case count as the same link. The inherited Add and the two parsers
 * skip that check, so they can store duplicates. matches is the central query: it treats its
 * argument as a set of required tags and reports whether this collection covers it. A stored term
 * of "*" acts as a wildcard for any term in its vocabulary.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;
using Newtonsoft.Json.Linq;
using com.quararex.common.utils;

namespace com.quararex.types
{
    public class TagCollection : List<TagLink>, ICloneable
    {
        /// <summary>
        /// Splits the input on semicolons and parses each trimmed piece with TagLink.fromString,
        /// keeping any duplicates. For example, "a:x; b:y" yields a:x and b:y. A trailing semicolon
        /// leaves an empty piece, and because that piece has no colon, TagLink.fromString throws on
        /// it.
        /// </summary>
        public static TagCollection fromString(string serializedTags)
        {
            TagCollection ret = new TagCollection();

            if (StringUtilities.isNonEmpty(serializedTags))
            {
                String[] tags = serializedTags.Split(";".ToCharArray());
                foreach (String tag in tags)
                    ret.Add(TagLink.fromString(tag.Trim()));
            }

            return ret;
        }

        public Boolean contains(TagLink tagLink)
        {
            return indexOf(tagLink) >= 0;
        }

        /// <summary>
        /// Does a linear search with TagLink.equals. Vocabulary and term are compared without
        /// regard to case, and a null field matches only another null field. Returns -1 when no
        /// link is equal.
        /// </summary>
        public int indexOf(TagLink tagLink)
        {
            for (int i = 0; i < Count; i++)
            {
                TagLink cur = this[i];
                if (cur.equals(tagLink))
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Builds a temporary link so the check uses the same case-insensitive rule as indexOf.
        /// </summary>
        public Boolean ContainsTerm(string vocabularyName, string vocabularyTerm)
        {
            return contains(new TagLink(vocabularyName, vocabularyTerm));
        }

        /// <summary>
        /// Compares the vocabulary exactly, so case matters here, unlike in GetTerms. Returns the
        /// term of the first link that matches, or null if none does.
        /// </summary>
        public string GetTerm(string vocabularyName)
        {
            foreach (TagLink tagLink in this)
            {
                if (tagLink.vocabulary.Equals(vocabularyName))
                {
                    return tagLink.vocabularyTerm;
                }
            }
            return null;
        }

        /// <summary>
        /// Matches the vocabulary without regard to case and collects every matching term in list
        /// order, repeats included. Returns an empty list when nothing matches.
        /// </summary>
        public ScriptFriendlyArrayList<string> GetTerms(string vocabularyName)
        {
            ScriptFriendlyArrayList<string> ret = new ScriptFriendlyArrayList<string>();
            foreach (TagLink tagLink in this)
            {
                if (string.Compare(tagLink.vocabulary, vocabularyName, true) == 0)
                {
                    ret.Add(tagLink.vocabularyTerm);
                }
            }
            return ret;
        }

        /// <summary>
        /// Appends only the incoming links that are not already present. Because contains checks
        /// the list as it grows, a duplicate inside the incoming collection is also added only
        /// once.
        /// </summary>
        public void MergeTags(TagCollection tags)
        {
            foreach (TagLink tagLink in tags)
            {
                if (!contains(tagLink))
                {
                    Add(tagLink);
                }
            }
        }

        /// <summary>
        /// Does nothing if an equal link is already present, ignoring case.
        /// </summary>
        public void AddTag(string vocabulary, string vocabularyTerm)
        {
            if (!ContainsTerm(vocabulary, vocabularyTerm))
            {
                Add(new TagLink(vocabulary, vocabularyTerm));
            }
        }

        /// <summary>
        /// JObject.GetValue returns null for a missing property, so if either property is absent
        /// nothing is added.
        /// </summary>
        public void AddTag(JObject tagLink)
        {
            JValue jVocab = (JValue)tagLink.GetValue("vocabulary");
            JValue jTerm = (JValue)tagLink.GetValue("vocabularyTerm");
            if (jVocab != null && jTerm != null)
            {
                string vocab = jVocab.Value.ToString();
                string term = jTerm.Value.ToString();
                AddTag(vocab, term);
            }
        }

        /// <summary>
        /// Removes only the first equal link; any duplicates stored through Add remain.
        /// </summary>
        public void removeTag(TagLink tag)
        {
            int index = indexOf(tag);
            if (index >= 0)
            {
                RemoveAt(index);
            }
        }

        /// <summary>
        /// Removes only the first link that is equal, ignoring case.
        /// </summary>
        public void RemoveTag(string vocabulary, string vocabularyTerm)
        {
            int index = indexOf(new TagLink(vocabulary, vocabularyTerm));
            if (index >= 0)
            {
                RemoveAt(index);
            }
        }

        /// <summary>
        /// If either property is missing, nothing is removed.
        /// </summary>
        public void RemoveTag(JObject tagLink)
        {
            JValue jVocab = (JValue)tagLink.GetValue("vocabulary");
            JValue jTerm = (JValue)tagLink.GetValue("vocabularyTerm");
            if (jVocab != null && jTerm != null)
            {
                string vocab = jVocab.Value.ToString();
                string term = jTerm.Value.ToString();
                RemoveTag(vocab, term);
            }
        }
        
        /// <summary>
        /// Adds the given instance itself, not a new TagLink, and only when no equal link is
        /// present.
        /// </summary>
        public void addTag(TagLink newTag)
        {
            if (!contains(newTag))
            {
                Add(newTag);
            }
        }

        /// <summary>
        /// Uses the same append-if-absent rule as MergeTags.
        /// </summary>
        public void addTags(TagCollection newTags)
        {
            foreach (TagLink tag in newTags)
            {
                if (!contains(tag))
                {
                    Add(tag);
                }
            }
        }

        public int getLength()
        {
            return Count;
        }

        /// <summary>
        /// Joins the links as vocabulary:term with ";" and no spaces, which is the format
        /// fromString reads back. For example, [a:x, b:y] becomes "a:x;b:y", and an empty
        /// collection becomes "".
        /// </summary>
        public override string ToString()
        {
            StringBuilder ret = new StringBuilder();
            Boolean first = true;
            foreach (TagLink tag in this)
            {
                if (!first)
                {
                    ret.Append(";");
                }
                else
                {
                    first = false;
                }
                ret.Append(tag.ToString());
            }
            return ret.ToString();
        }

        /// <summary>
        /// Checks whether this collection covers every tag in the argument. The wildcard only works
        /// on this side: a "*" term in tagsToCompare is matched literally. Example: if this holds
        /// {color:red, size:*}, then {Color:RED, size:large} matches, but {color:blue} does not.
        /// </summary>
        public Boolean matches(TagCollection tagsToCompare)
        {
            // First Check :
            // simplest check first -> everything matches empty or null
            if (tagsToCompare == null)
            {
                return true;
            }
            if (tagsToCompare.Count == 0)
            {
                return true;
            }

            // Second Check:
            // simple check -> order of tags does not matter
            // we simply ensure that theTag has at *least* all the tags *in any order*
            foreach (TagLink tagToCompare in tagsToCompare)
            {
                // Each required tag needs one link here with the same vocabulary, ignoring case,
                // and either an equal term or "*". The first miss returns false.
                Boolean foundMatch = false;
                foreach (TagLink tagToCheck in this)
                {
                    if (string.Compare(tagToCheck.vocabulary, tagToCompare.vocabulary, true) == 0)
                    {
                        if (string.Compare(tagToCheck.vocabularyTerm, tagToCompare.vocabularyTerm, true) == 0 || tagToCheck.vocabularyTerm.Equals("*"))
                        {
                            foundMatch = true;
                            break;
                        }
                    }
                }

                if (!foundMatch)
                {
                    return false;
                }
            }

            // Third Check :
            // Make sure we don't have a simple case where every vocabulary is unique
            Boolean allVocabularyNamesAreUnique = true;
            // The HashSet uses the default case-sensitive comparison, so "Color" and "color" count
            // as two vocabularies. For example, {color:red, color:blue} gives 1 distinct name for
            // 2 tags, which sends the check to the grouped branch.
            if (tagsToCompare.Count > 1)
            {
                HashSet<string> vocabInBigTag = new HashSet<string>();
                foreach (TagLink tag in tagsToCompare)
                { 
                    if(!vocabInBigTag.Contains(tag.vocabulary)) 
                        vocabInBigTag.Add(tag.vocabulary);
                }

                if (vocabInBigTag.Count != tagsToCompare.Count)
                {
                    allVocabularyNamesAreUnique = false;
                }
            }

            // Repeats the per-tag check, this time comparing with InvariantCultureIgnoreCase
            // instead of the current-culture comparison used above.
            if (allVocabularyNamesAreUnique) // simple case!
            {
                // simplified : for each tag in tagsToCompare, find a matching tag in theTag
                foreach (TagLink tagLink in tagsToCompare)
                {
                    Boolean matched = false;
                    foreach (TagLink tag2 in this)
                    {
                        if (tag2.vocabulary.Equals(tagLink.vocabulary, StringComparison.InvariantCultureIgnoreCase))
                        {
                            if (tag2.vocabularyTerm.Equals(tagLink.vocabularyTerm, StringComparison.InvariantCultureIgnoreCase) ||
                                tag2.vocabularyTerm.Equals("*"))
                            {
                                matched = true;
                                break;
                            }
                        }
                    }
                    if (!matched)
                    {
                        return false;
                    }
                }
            }
            else // ok, the hard case!
            {
                // Algorithm: for each tag in tagsToCompare, find all the vocab terms for the vocab
                // Then compare each tag in theTag to this list.
                // Need not match in order in either tagsToCompare or theTag.
                
                // create a map from vocab strings to tags
                Dictionary<string, TagCollection> tagMap = new Dictionary<string, TagCollection>();
                // Groups the required tags by vocabulary. The dictionary keys are case-sensitive,
                // like the HashSet above.
                foreach (TagLink tagLink in tagsToCompare)
                {
                    TagCollection foundTags;
                    if (!tagMap.TryGetValue(tagLink.vocabulary, out foundTags))
                    {
                        foundTags = new TagCollection();
                        tagMap.Add(tagLink.vocabulary, foundTags);
                    }
                    foundTags.Add(tagLink);
                }

                // For each set of vocabTerms under a key
                foreach (TagCollection ttc in tagMap.Values)
                {
                    Boolean matched = false;
                    foreach (TagLink tagLink in ttc)
                    {
                        foreach (TagLink myLink in this)
                        {
                            if (myLink.vocabulary.Equals(tagLink.vocabulary, StringComparison.InvariantCultureIgnoreCase))
                            {
                                if (myLink.vocabularyTerm.Equals(tagLink.vocabularyTerm, StringComparison.InvariantCultureIgnoreCase) ||
                                    myLink.vocabularyTerm.Equals("*"))
                                {
                                    matched = true; // this set of vocab terms matches
                                    break;
                                }
                            }
                        }
                    }
                    if (!matched) return false;
                }
            }

            // if we made it through all the checks, return true
            return true;
        }

        /// <summary>
        /// Returns only 0 (matches) or -1, never a positive value. The result is one-way, like
        /// matches.
        /// </summary>
        public int compareTo(TagCollection tags)
        {
            if (matches(tags))
            {
                return 0;
            }
            return -1;
        }

        /// <summary>
        /// Makes a shallow copy: the new list holds the same TagLink instances, so changing a
        /// link's fields shows in both collections.
        /// </summary>
        public Object Clone()
        {
            TagCollection clone = new TagCollection();
            clone.AddRange(this);
            return clone;
        }

        /// <summary>
        /// Two nulls are equivalent, and one null against a collection is not. Otherwise the result
        /// is one-way: t1 {a:x, b:y} against t2 {a:x} is true, but swapping them gives false.
        /// </summary>
        public static Boolean areEquivalent(TagCollection t1, TagCollection t2)
        {
            if (t1 == null)
            {
                if (t2 == null)
                    return true;
                else
                    return false;
            }
            else if (t2 == null)
                return false;
            else
                return t1.matches(t2);
        }

        /// <summary>
        /// XmlElement.GetAttribute returns an empty string for a missing attribute, and that string
        /// is then passed to fromString.
        /// </summary>
        public static TagCollection fromXML(XmlElement element)
        {
            return fromString(element.GetAttribute("tags"));
        }

        /// <summary>
        /// CreateElement does not insert the new element into the document, so the caller must
        /// append it.
        /// </summary>
        public XmlElement toXML(XmlDocument doc, string name)
        {
            XmlElement ret = doc.CreateElement(name);
            ret.SetAttribute("tags", ToString());
            return ret;
        }

        /// <summary>
        /// A null array gives an empty collection. Each element must be an object with both
        /// properties; unlike AddTag(JObject), nothing is skipped, and duplicates are kept.
        /// </summary>
        public static TagCollection fromJSON(JArray jsonArray)
        {
            TagCollection ret = new TagCollection();

            if (jsonArray == null) return ret;
            for (int i = 0, n = jsonArray.Count; i < n; i++)
            {
                JObject cur = (JObject)jsonArray[i];
                TagLink tagToAdd = new TagLink();
                tagToAdd.vocabulary = ((JValue)(cur.GetValue("vocabulary"))).Value.ToString();
                tagToAdd.vocabularyTerm = ((JValue)(cur.GetValue("vocabularyTerm"))).Value.ToString();
                ret.Add(tagToAdd);
            }
            
            return ret;
        }

        /// <summary>
        /// Writes one object per link, with the same property names that fromJSON and
        /// AddTag(JObject) read.
        /// </summary>
        public JArray toJSON()
        {
            JArray jsonArray = JSONUtilities.createJSONArray();
            foreach (TagLink tag in this)
            {
                JObject tagObject = JSONUtilities.createJSON();
                tagObject.Add("vocabulary", tag.vocabulary);
                tagObject.Add("vocabularyTerm", tag.vocabularyTerm);
                jsonArray.Add(tagObject);
            }
            return jsonArray;
        }
    }
}
