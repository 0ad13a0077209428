/*
 * Drives the player during the PreAction and Action states. It switches control between the
 * first-person character and the bastion's cannons, draws a HUD row for each cannon and shows the
 * in-game menu. Enable must run after bastion is set, because it builds the cannon list that
 * NextCannon, the Tool keys, DrawHUD and AutomaticCannons all index. current_cannon is null while
 * the player walks, and SelectCannon and LeaveCannon keep it in step with the character's camera,
 * listener and input scripts. Each frame Update handles Escape, reads keys only while the cursor
 * is locked, drops a dead cannon and posts HUD messages, while OnGUI draws.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using System;

public class ActionCharacterController : MonoBehaviour
{
    /// <summary>
    /// Found in Start; the rest of the class uses it without a null check.
    /// </summary>
    GameLogic game_logic;
    /// <summary>
    /// Used only by Start to log a missing child; SetEnabled looks the child up again itself.
    /// </summary>
    Transform Camera;
    /// <summary>
    /// The cannon being manned, or null while the player walks; only SelectCannon sets it and only
    /// LeaveCannon clears it.
    /// </summary>
    CannonHuman current_cannon;
    /// <summary>
    /// Position in cannons used by NextCannon and the Tool keys; -1 means none, so the next
    /// NextCannon starts at 0.
    /// </summary>
    int current_cannon_index = 0;

    /// <summary>
    /// Its blocks supply the cannons; it must be assigned before Enable is called.
    /// </summary>
    internal Bastion bastion;

    /// <summary>
    /// A snapshot taken by Enable; it stays null until the first Enable.
    /// </summary>
    List<CannonHuman> cannons;

    void Awake()
    {
    }

    void Start()
    {
        game_logic = (GameLogic)FindObjectOfType(typeof(GameLogic));

        if (game_logic == null)
        {
            Debug.LogError("Cannot find GameLogic");
        }

        Camera = transform.Find("Camera");

        if (Camera == null)
        {
           Debug.LogError("Cannot find Camera component");
        }
    }

    void ToggleFlyMode()
    {
        // Needs a CharacterMotor on the same object; each call flips fly mode on or off.
        CharacterMotor motor = GetComponent<CharacterMotor>();
        motor.movement.fly_mode = !motor.movement.fly_mode;
    }

    public void Enable()
    {
        enabled = true;
        // Requires `bastion` to be set; the list is built on each enabling, so cannons placed since
        // the last battle are included. With no cannon in hand the index is -1, so the first
        // NextCannon moves to index 0.
        cannons = GetCannonList();
        current_cannon_index = cannons.IndexOf(current_cannon);
    }

    public void Disable()
    {
        // Leaving the cannon first gives the view back to the character, then disabling the
        // component stops its Update and OnGUI.
        LeaveCannon();
        enabled = false;
    }

    /// <summary>
    /// Turns the character's camera, audio listener, mouse-look, motor and input scripts on or off
    /// together, so that only the character or the cannon draws the view, hears and takes input.
    /// </summary>
    void SetEnabled(bool now_enabled)
    {
        Transform Camera = transform.Find("Camera");

        Camera.camera.enabled = now_enabled;
        Camera.GetComponent<AudioListener>().enabled = now_enabled;

        foreach (MouseLook script in GetComponentsInChildren<MouseLook>())
        {
            script.enabled = now_enabled;
        }

        foreach (CharacterMotor script in GetComponentsInChildren<CharacterMotor>())
        {
            script.enabled = now_enabled;
        }

        foreach (FPSInputController script in GetComponentsInChildren<FPSInputController>())
        {
            script.enabled = now_enabled;
        }
    }

    void Leave() {
        SetEnabled(false);
    }

    void Enter() {
        SetEnabled(true);
    }

    void LeaveCannon()
    {
        if (current_cannon != null)
        {
            // The cannon is told to leave before the character takes over again; the reference is
            // cleared last.
            current_cannon.Leave();
            Enter();
            current_cannon = null;
        }
    }

    void SelectCannon(CannonHuman cannon)
    {
        // Leaving the old cannon re-enables the character only for the next step to disable it, so
        // picking the cannon already manned leaves it and enters it again.
        if (current_cannon != null) 
        {
            LeaveCannon();
        }

        Leave();
        current_cannon = cannon;
        current_cannon.Enter();
    }

    List<CannonHuman> GetCannonList()
    {
        // Keeps only Cannon blocks whose CannonHuman can be controlled when this runs; the list
        // follows the order in which the dictionary enumerates its values.
        List<CannonHuman> result = new List<CannonHuman>();

        foreach (Block block in bastion.blocks.Values)
        {
            if (block.original_element.element.type == Element.Type.Cannon)
            {
                CannonHuman cannon = block.transform.GetComponent<CannonHuman>();

                if (cannon.cannon.CanBeControlled())
                {
                    result.Add(cannon);
                }
            }
        }

        return result;
    }

    /// <summary>
    /// Searches forward for a controllable cannon and wraps at most twice; if none is found, or the
    /// list is empty, it returns to the character.
    /// </summary>
    void NextCannon()
    {
        int Cycles = 0;

        // The search starts just after the current cannon, so with 3 cannons where only index 1 is
        // controllable, starting from 1 it checks 2, wraps to 0 and then selects 1 again.
        current_cannon_index++;

        // Cycles counts wraps. With 3 cannons, none controllable and a start at index 1, it checks
        // 2, 0, 1, 2 and 0, then stops on the second wrap.
        while(Cycles < 2 && cannons.Count > 0)
        {
            if (current_cannon_index == cannons.Count) 
            {
                current_cannon_index = 0;
                Cycles++;
            }

            if (cannons[current_cannon_index].cannon.CanBeControlled())
            {
                SelectCannon(cannons[current_cannon_index]);
                return;
            }

            current_cannon_index++;
        }

        // Failing the search resets the index to -1, so the next NextCannon starts from 0.
        current_cannon_index = -1;
        LeaveCannon();
    }

    void SelectCannon(int index)
    {
        // Out-of-range keys do nothing; for example Tool5 with 3 cannons. Controllability is not
        // checked here.
        if (index >= 0 && index < cannons.Count)
        {
            current_cannon_index = index;
            SelectCannon(cannons[index]);
        }
    }

    void ActionMenu()
    {
        // The count must equal the buttons drawn below, including the optional Main Menu, Restart
        // and Quit.
        int button_count = 3 + (Config.MainMenu() ? 1 : 0) + (game_logic.isSingle() ? 1 : 0) + (Config.Quit() ? 1 : 0);

       	Menu.Begin("In Game Menu", button_count);

        // Each button's branch runs only on the frame it is clicked.
        if (GUILayout.Button("Cancel"))
        {
            game_logic.CloseGUI();
        }

        if (GUILayout.Button("About Level"))
        {
            game_logic.CloseGUI();
            game_logic.OpenGUI(GUI_State.Description);
        }

        if (GUILayout.Button("Settings"))
        {
            game_logic.CloseGUI();
            game_logic.OpenGUI(GUI_State.Settings);
        }

        if (Config.MainMenu() && GUILayout.Button("Main Menu"))
        {
            game_logic.MainMenu();
        }

        if (game_logic.isSingle() && GUILayout.Button("Restart"))
        {
            // After a restart the menu is closed.
            game_logic.Restart();
            game_logic.CloseGUI();
        }

        if (Config.Quit() && GUILayout.Button("Quit"))
        {
            game_logic.Quit();
        }

        Menu.End();
    }

    void DrawHUD()
    {
        // Every row uses the same 1x1 cannon icon.
        Texture image = game_logic.elements_by_name[Element.Name.Cannon_1x1].texture;

        GUILayout.BeginVertical();

        for (int i = 0; i < cannons.Count; i++)
        {
            CannonHuman cannon = cannons[i];
            Health health = cannon.cannon.health;

            bool selected = (current_cannon == cannon);
            bool alive = health.Alive();

            float reload = cannon.cannon.getReloadStatus();

            GUIStyle style = Style.DEFAULT_ELEMENT;

            // A dead cannon is always shown as illegal, even when it is the one selected.
            if (!alive)
            {
                style = Style.ILLEGAL_ELEMENT;
            }
            else if (selected)
            {
                style = Style.CURRENT_ELEMENT;
            }

            GUILayout.BeginHorizontal(style);
            GUILayout.Label(image, style);
            // Rows are numbered from 1, as the Tool keys that select them.
            GUILayout.Label(String.Format ("{0}: {1}%", i + 1, health.getHealthPercent() * 100));
            // The slider's return value is discarded, so it only displays reload progress from 0
            // to 1.
            GUILayout.HorizontalSlider(reload, 0, 1, GUILayout.Width(50));
            GUILayout.Label(cannon.fire_mode.ToString());
            GUILayout.EndHorizontal();
        }

        GUILayout.EndVertical();
    }

    void UpdateHUD()
    {
        game_logic.messages.Add(game_logic.game_state == GameState.Action ? "Action Mode": "PreAction Mode", MessageKind.Tool);

        if (game_logic.current_level != null)
        {
            game_logic.DrawPlayersStat();

            // The limit matches the current state; a value of 0 or less means no timer is shown.
            float ProcessTimeLimit = game_logic.game_state == GameState.Action ? game_logic.current_level.action_time_limit : game_logic.current_level.preaction_time_limit;

            if (ProcessTimeLimit > 0)
            {
                float TimeLeft = ProcessTimeLimit - game_logic.time_info.getTime(game_logic.game_state);
                // The warning style applies under 5 seconds or on any whole second that is a
                // multiple of 30. For example, 60.7 truncates to 60 and warns (though Math.Round
                // shows 61), 61.4 does not, and 4.2 does.
                bool is_annoying = TimeLeft < 5 || ((int)TimeLeft) % 30 == 0;
                game_logic.messages.Add("Time Left: " + Math.Round(TimeLeft), is_annoying ? MessageKind.Warning : MessageKind.Important);
            }

            // Shots are shown only when the level limits them.
            if (game_logic.current_level.limit_shots > 0)
            {
                string shots_stat = string.Format("Shots: {0}/{1}", game_logic.local_player.shots_taken, game_logic.current_level.limit_shots);
                game_logic.messages.Add(shots_stat, MessageKind.Tool);
            }
        }
    }
    void OnGUI()
    {
        // Outside PreAction and Action nothing is drawn.
        if (game_logic.game_state != GameState.Action && game_logic.game_state != GameState.PreAction)
        {
            return;
        }
      
        DrawHUD();

        switch (game_logic.gui_state)
        {
            case GUI_State.None:
                
                // A left click with no GUI open locks the cursor, and Update needs the lock before
                // it reads game keys.
                if (Input.GetMouseButton(0))
                {
                    game_logic.SetCursorLock(true);
                }

                break;
            case GUI_State.Menu:
                ActionMenu();
                break;
            case GUI_State.Settings:
                game_logic.SettingsMenu();
                break;
        }
    }

    void ProcessInput() {
        if (Input.GetButtonDown("NextCannon"))
        {
            NextCannon();
        }

        // Tool1 to Tool9 map to indices 0 to 8, so only the first nine cannons have a key.
        for (int i = 1; i <= 9; i++)
        {
            if (Input.GetButtonDown("Tool" + i))
            {
                SelectCannon(i - 1);
            }
        }

        if (Input.GetButtonDown("ToggleFlyMode"))
        {
            ToggleFlyMode();
        }

        if (Input.GetButtonDown("AutomaticCannons"))
        {
            AutomaticCannons();
        }
    }

    void AutomaticCannons()
    {
        // Every listed cannon is switched, whether or not it is alive or controllable.
        foreach (CannonHuman cannon in cannons)
        {
            cannon.SetFireMode(CannonHuman.FireMode.Automatic);
        }
    }

    void Update()
    {
        // Escape first leaves a manned cannon, then opens the menu, and on a third press closes
        // whatever GUI is open.
        if (Input.GetKeyDown("escape"))
        {
            if (current_cannon != null)
            {
                LeaveCannon();
            }
            else if (game_logic.gui_state == GUI_State.None)
            {
                game_logic.OpenGUI(GUI_State.Menu);
            }
            else
            {
                game_logic.CloseGUI();
            }
        }

        if (game_logic.game_state == GameState.Action || game_logic.game_state == GameState.PreAction)
        {
            if (game_logic.cursor_locked)
            {
                ProcessInput();
            }
        }

        // A cannon that dies while manned hands control back to the character.
        if (current_cannon != null && !current_cannon.cannon.alive)
        {
            LeaveCannon();
        }

        // HUD messages are posted every frame in any game state.
        UpdateHUD();
    }
}
