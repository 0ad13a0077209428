/*
 * Shows the single-player campaigns, then the chosen campaign's levels, and starts the clicked
 * level. Update polls DownloadManager each frame: first for campaigns.xml until the list parses,
 * then for the file named by campaign_key until the campaign parses. OnGUI draws the campaign once
 * it is loaded, or else the campaign list. StartGame stores the campaign and level index in Config
 * before loading the level's scene.
 */
using UnityEngine;
using System;

public class SingleplayerMenu : MonoBehaviour
{
    private CampaignList campaignList;
    private Campaign campaign;
    /// <summary>
    /// A non-null key with no campaign loaded tells Update to keep polling for that file.
    /// </summary>
    private string campaign_key;
    private Vector2 scroll_position = Vector2.zero;
    private Messages messages = new Messages();

    public AudioClip clickSound;

    private bool Button(string text)
    {
        if (GUILayout.Button(text))
        {
            audio.PlayOneShot(clickSound);
            return true;
        }
        return false;
    }

    void Awake()
    {
        messages.Start();
    }

    void OnGUI()
    {
        messages.Draw();

        if (campaign != null)
        {
            Menu.Begin(campaign.name, 9, 250);

            scroll_position = GUILayout.BeginScrollView(scroll_position);

            for (int i = 0; i < campaign.levels.Count; ++i)
            {
                Level level = campaign.levels[i];

                if (Button(level.name))
                {
                    StartGame(level, i);
                }
            }

            GUILayout.EndScrollView();

            if (Button("Back"))
            {
                // Clearing both fields returns to the list without a reload; a single campaign is
                // auto-selected only when the list is first parsed, so it is not chosen again.
                campaign = null;
                campaign_key = null;
            }

            if (Config.MainMenu())
            {
                // This button plays no click sound.
                if (GUILayout.Button("Main Menu"))
                {
                    Application.LoadLevel(Config.GetMainMenuLevel());
                }
            }

            Menu.End();
        }
        else if (campaignList != null)
        {
            Menu.Begin("Single Player Menu", 6, 250);

            scroll_position = GUILayout.BeginScrollView(scroll_position);

            foreach (CampaignElement c in campaignList.campaigns)
            {
                if (Button(c.name))
                {
                    SelectCampaign(c);
                }
            }

            GUILayout.EndScrollView();

            if (Config.MainMenu() && Button("Main Menu"))
            {
                Application.LoadLevel(Config.GetMainMenuLevel());
            }

            Menu.End();
        }
    }

    void SelectCampaign(CampaignElement c)
    {
        campaign_key = c.file;
    }

    void StartGame(Level level, int index)
    {
        Config.change_level_kind = Config.ChangeLevelKind.SinglePlayer;
        // The index is the level's position in the campaign.
        Config.current_singleplayer_level = index;
        Config.campaign = campaign;
        Application.LoadLevel(level.map.scene);
    }

    void Update()
    {
        // Messages are rebuilt every frame.
        messages.Clear();

        if (campaignList == null)
        {
            messages.Add("Loading Campaigns", MessageKind.Centred);
            messages.Add(Config.getCampaignPath(name), MessageKind.Tool);

            string text = DownloadManager.getCampaign("campaigns.xml");

            if (text != null)
            {
            	campaignList = CampaignList.ReadXML(text);

                // With one campaign the list is skipped.
                if (campaignList.campaigns.Count == 1)
                {
                    SelectCampaign(campaignList.campaigns[0]);
                }
            }
        }
        else if (campaign == null && campaign_key != null)
        {
            messages.Add("Loading Campaign", MessageKind.Centred);

            string text = DownloadManager.getCampaign(campaign_key);

            if (text != null)
            {
                campaign = Campaign.ReadXML(text);
            }
        }
    }
}
