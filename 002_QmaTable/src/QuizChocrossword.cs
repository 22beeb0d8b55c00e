/*
 * An empty QuizBase subclass; every member comes from QuizBase.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class QuizChocrossword : QuizBase {
}
