/*
 * Converts a parsed server response, given as nested dictionaries and lists, into an XmlDocument
 * rooted at <quiz> with one <quizN> element per quiz, and collects those elements in quizNodeList.
 * Parse rebuilds the document and the list on each call, then hands each quiz dictionary to
 * ParseQuiz, which appends its element under the shared root. The response's quiz entry carries a
 * num count and a quiz value that is a single dictionary when num is 1 and a list otherwise.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Xml;

using QuizDataList = System.Collections.Generic.List<System.Xml.XmlNode>;

namespace GameRequest
{
    public class QuizData
    {
        //======================================================================
        // VARIABLES
        //======================================================================
        private XmlDocument  m_Xml      = null;
        private XmlNode      m_NodeRoot = null;
        /// <summary>
        /// Holds the same nodes appended under m_NodeRoot, in order; Parse replaces it with a new
        /// list, so a list obtained earlier keeps the older nodes.
        /// </summary>
        private QuizDataList m_QuizNodeList;

        //======================================================================
        // PROPERTIES
        //======================================================================

        public QuizDataList quizNodeList
        {
            get{ return m_QuizNodeList ;}
        }
        //======================================================================
        // PUBLIC METHODS
        //======================================================================
        public void Parse(object result)
        {
            // The reset happens before any check, so each early return still leaves an empty list
            // and a document holding only the <quiz> root.
            m_QuizNodeList   = new QuizDataList();
            m_Xml            = new XmlDocument();
            XmlDeclaration decl = m_Xml.CreateXmlDeclaration("1.0", "UTF-8", null);
            m_Xml.AppendChild(decl);
            m_NodeRoot = m_Xml.AppendChild(m_Xml.CreateElement("quiz"));

            // result must be a Dictionary<string, object> for res to be usable.
            Dictionary<string, object> res = result as Dictionary<string, object>;
            if( ! res.ContainsKey("quiz") ){
                return;
            }
            Dictionary<string, object> quiz      = res["quiz"] as Dictionary<string, object>;
            if(null == quiz){
                return;
            }
            
            // num goes through ToString, so it may arrive as a string or as a number.
            int quizNum = int.Parse(quiz["num"].ToString());
            //アイテムが無い時は無し
            if(0 == quizNum){
                return;
            }
            // For exactly one quiz the value is a dictionary, not a list, and it becomes quiz0.
            if( 1 == quizNum ){
                Dictionary<string, object> quiz1 = quiz["quiz"] as Dictionary<string, object>;
                m_QuizNodeList.Add( ParseQuiz(quiz1, 0) );
                return;
            }else{
                //クイズが複数存在するので、カウント
                IList quizList = quiz["quiz"] as IList;
                // Runs num times rather than quizList.Count. Entries that are not dictionaries are
                // skipped but keep their index, so a list of three with the middle one invalid
                // yields quiz0 and quiz2.
                for (int i = 0; i < quizNum; i++){
                    Dictionary<string, object> arranged_data = quizList[i] as Dictionary<string, object>;  
                    if(null == arranged_data){
                        continue;
                    }
                    m_QuizNodeList.Add( ParseQuiz(arranged_data, i));
                }
            }
        }
        /// <summary>
        /// Fields are written in a fixed order: the six id and category fields, then text1 to
        /// text8, then answer, then disttext and opt when present. Every key other than disttext
        /// and opt must exist, or the indexer throws.
        /// </summary>
        private XmlNode ParseQuiz(Dictionary<string, object> quiz, int idxStore)
        {
            string key_quiz_id_     = "quiz_id";
            string key_grp_id_      = "grp_id";
            string key_genre_       = "genre";
            string key_type_        = "type";
            string key_kind_        = "kind";
            string key_difficult_   = "difficult";
            string[] key_text_array = { "text1", "text2", "text3", "text4", "text5", "text6", "text7", "text8" };
            string key_answer_      = "answer";
            string key_disttext_    = "disttext";
            string key_opt_         = "opt";
            XmlNode nodeQuiz = m_NodeRoot.AppendChild(m_Xml.CreateElement("quiz" + idxStore.ToString()));
            nodeQuiz.AppendChild(m_Xml.CreateElement(key_quiz_id_)   ).InnerText  = quiz[key_quiz_id_].ToString();
            nodeQuiz.AppendChild(m_Xml.CreateElement(key_grp_id_)    ).InnerText  = quiz[key_grp_id_].ToString();
            nodeQuiz.AppendChild(m_Xml.CreateElement(key_genre_)     ).InnerText  = quiz[key_genre_].ToString();
            nodeQuiz.AppendChild(m_Xml.CreateElement(key_type_)      ).InnerText  = quiz[key_type_].ToString();
            nodeQuiz.AppendChild(m_Xml.CreateElement(key_kind_)      ).InnerText  = quiz[key_kind_].ToString();
            nodeQuiz.AppendChild(m_Xml.CreateElement(key_difficult_) ).InnerText  = quiz[key_difficult_].ToString();
            for(int ii = 0; ii < key_text_array.Length; ii++){
                // A non-string value still gets its element, with empty text, so all eight text
                // elements appear in order.
                if( (quiz[key_text_array[ii]].GetType() == typeof(string)) ){
                    nodeQuiz.AppendChild(m_Xml.CreateElement(key_text_array[ii])).InnerText  = quiz[key_text_array[ii]].ToString();
                }else{
                    nodeQuiz.AppendChild(m_Xml.CreateElement(key_text_array[ii])).InnerText = string.Empty;
                }
            }
            // A string gives one <answer>; any other value is treated as a list, and each item
            // becomes a sibling <answer>, so two answers produce two elements.
            if( (quiz[key_answer_].GetType() == typeof(string))){
                nodeQuiz.AppendChild(m_Xml.CreateElement(key_answer_)).InnerText  = quiz[key_answer_].ToString();
            }else{
                IList answerList = quiz[key_answer_] as IList;  
                for (int i = 0; i < answerList.Count; i++){
                    nodeQuiz.AppendChild(m_Xml.CreateElement(key_answer_)).InnerText  = answerList[i].ToString();
                }
            }
            // disttext follows the same string-or-list rule as answer but is optional.
            if(quiz.ContainsKey(key_disttext_)){
                if( (quiz[key_disttext_].GetType() == typeof(string))){
                    nodeQuiz.AppendChild(m_Xml.CreateElement(key_disttext_)).InnerText  = quiz[key_disttext_].ToString();
                }else{
                    IList disttextList = quiz[key_disttext_] as IList;  
                    for (int i = 0; i < disttextList.Count; i++){
                        nodeQuiz.AppendChild(m_Xml.CreateElement(key_disttext_)).InnerText  = disttextList[i].ToString();
                    }
                }
            }
            if(quiz.ContainsKey(key_opt_)){
                nodeQuiz.AppendChild(m_Xml.CreateElement(key_opt_)).InnerText  = quiz[key_opt_].ToString();
            }
            return nodeQuiz;
        }
    }
}
