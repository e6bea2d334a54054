/*
 * Runs an eight-question form in which each question is a Transform whose Toggle children act as
 * choices, keyed by the toggle's name. Init maps each question to an empty answer and hooks every
 * toggle to OnToggleClick, which updates that question's stored answer. Questions E, F and G allow
 * several choices; the others keep a single one. Submit writes each stored answer to the log.
 */
using Mars.Core;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class QuestionDlg : DlgBehaviour
{
    private Transform QuestionA;
    private Transform QuestionB;
    private Transform QuestionC;
    private Transform QuestionD;
    private Transform QuestionE;
    private Transform QuestionF;
    private Transform QuestionG;
    private Transform QuestionH;
    private Button SubmitButton;

    /// <summary>
    /// Per-question answer strings; multi-choice questions hold the names of the selected toggles
    /// joined without separators.
    /// </summary>
    private Dictionary<Transform, string> answers;

    protected override MaskType GetMaskType()
    {
        return MaskType.All;
    }

    public override void Init()
    {
        QuestionA = GetOutlet<Transform>("QuestionA");
        QuestionB = GetOutlet<Transform>("QuestionB");
        QuestionC = GetOutlet<Transform>("QuestionC");
        QuestionD = GetOutlet<Transform>("QuestionD");
        QuestionE = GetOutlet<Transform>("QuestionE");
        QuestionF = GetOutlet<Transform>("QuestionF");
        QuestionG = GetOutlet<Transform>("QuestionG");
        QuestionH = GetOutlet<Transform>("QuestionH");
        SubmitButton = GetOutlet<Button>("SubmitButton");

        answers = new Dictionary<Transform, string> {
            {QuestionA,string.Empty},
            {QuestionB,string.Empty},
            {QuestionC,string.Empty},
            {QuestionD,string.Empty},
            {QuestionE, string.Empty},
            {QuestionF, string.Empty},
            {QuestionG, string.Empty},
            {QuestionH, string.Empty}
        };

        foreach (var answer in answers)
        {
            Toggle[] toggles = answer.Key.GetComponentsInChildren<Toggle>();

           foreach(var toggle in toggles)
            {
                // Each listener captures its own question and toggle from the loops.
                toggle.onValueChanged.AddListener((value) =>
                {
                    OnToggleClick(answer.Key, toggle, toggle.name);
                });
            }            
        }

        SubmitButton.onClick.AddListener(OnClick);
    }

    private void OnToggleClick(Transform trans,Toggle toggle, string key)
    {
        // For E, F and G, turning a toggle on appends its name and turning it off removes that
        // name, e.g. "AC" with toggle "C" turned off becomes "A".
        if (trans == QuestionE || trans == QuestionF || trans == QuestionG)
        {
            if (toggle.isOn)
            {
                answers[trans] += key;
            }else
            {
                answers[trans] = answers[trans].Replace(toggle.name, string.Empty);
            }
        }else
        {
            // Turning a toggle off leaves the answer as it was, so the stored value is the last
            // toggle turned on.
            if(toggle.isOn)
            {
                answers[trans] = key;
            }
        }
    }

    private void OnClick()
    {
        foreach (var result in answers)
        {
            Debug.Log(result.Value);
        }
    }

    /// <summary>
    /// Colours the QuestionText title of each unanswered question red.
    /// </summary>
    private bool CheckAllSelected()
    {
        foreach (var result in answers)
        {
            if (string.IsNullOrEmpty(result.Value))
            {
                GameObject go = result.Key.Find("QuestionText").gameObject;

                Text title = go.GetComponent<Text>();

                title.color = Utils.Red;
            }
        }

        return true;
    }
}
