/*
 * Reference-counted loading overlay. Each Show adds a tag and turns on the overlay and,
 * optionally, the input guard. The overlay hides only once every tag has been removed, either
 * immediately or after HideDelay seconds counted down in Update.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using static ObjNullChecker;
using TMPro;

public class Loading : SingletonBehaviour<Loading> {
    private const float HideDelay = 0.1f;

    [Header("GameObject")]
    [NotNull]
    [SerializeField]
    private GameObject loadingRoot;

    [SerializeField]
    [NotNull]
    private TextMeshProUGUI text;

    private float hideTimer;

    private List<string> tags = new List<string>();

    // +:-:+:-:+:-:+:- Unity section +:-:+:-:+:-:+:-:+:-:+:-:+:-:+:-:+:-:+

    private void Awake()
    {
        this.loadingRoot.SetActive( false );
    }

    // +:-:+:-:+:-:+:- Operation section +:-:+:-:+:-:+:-:+:-:+:-:+:-:+:-:+

    public void SetText( string _message )
    {
        this.text.text = _message;
    }

    public void Show( string _tag, bool gurd = true )
    {
        if( _tag.Length <= 0 ) return;

        // Resetting the timer cancels a pending delayed hide started by an earlier Hide.
        this.hideTimer = 0;
        this.tags.Add( _tag );

        if( gurd == true )
        {
			ScreenInfo.SetActiveGuardFilter( true );
		}

        this.loadingRoot.SetActive( true );
    }

    public void Hide( string _tag, bool _hideNow = false )
    {
        // Only one occurrence is removed, so a tag shown twice needs two Hide calls.
        if( this.tags.Contains( _tag ) == true )
        {
            this.tags.Remove( _tag );
        }

        if( this.tags.Count <= 0 )
        {
            if( _hideNow == true )
            {
                this.hideNow();
            }
            else
            {
                this.hideTimer = HideDelay;
            }
		}
    }

    public void HideAll( bool _hideNow = false )
    {
        this.tags.Clear();
        // Show never stores an empty tag, so this call only triggers the hide, since the list was
        // just cleared.
        this.Hide( string.Empty, _hideNow );
    }

    private void hideNow()
    {
        this.loadingRoot.SetActive( false );
        // Clears the guard filter even if the matching Show passed gurd as false.
        ScreenInfo.SetActiveGuardFilter( false );
    }

	private void Update()
	{
        if( this.hideTimer > 0 )
        {
            this.hideTimer -= Time.deltaTime;
            if( this.hideTimer <= 0 )
            {
                this.hideNow();
            }
		}
    }
}
