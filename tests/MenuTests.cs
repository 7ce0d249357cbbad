/*
 * Drives the LunarMenu scene through typed commands and checks the intro before a new mission, the
 * three-step Hard confirmation, the Continue button, the credits roll, quit, the sandbox button,
 * the radio, and music ducking during comms in the campaign. Each test starts the host itself,
 * clicks named buttons and reads labels from the screen dump. Outcomes are checked through the
 * loaded scene name and the static difficulty and continue flags.
 */
using System.IO;
using System.Linq;
using AlneLin.Prototype;
using UnityEngine;
using Xunit;

namespace LunarHost.Tests
{
    /// <summary>Jobs 1-6: the menu scene.</summary>
    public sealed class MenuTests : HostTest
    {
        [Fact]
        public void NewMissionPlaysTheIntroThenLoadsTheCampaign()
        {
            Start();
            // The intro dialogue advances in three ways: by itself after 8 s, on space and on
            // next. Its last page relabels the button for the landing, and enter then starts
            // loading.
            Run("click newMission", "click normal");
            string first = Text("dialogue");
            Assert.Equal("Далее", Text("nextLabel"));
            Run("wait 8");
            Assert.NotEqual(first, Text("dialogue"));
            string second = Text("dialogue");
            Run("key space", "wait 0.1");
            Assert.NotEqual(second, Text("dialogue"));
            Run("click next", "wait 0.1");
            Assert.Equal("К посадке", Text("nextLabel"));
            Run("key enter", "wait 0.1");
            Assert.StartsWith("Загрузка · ", Text("progress"));
            Run("wait 1");
            Assert.Equal("LunarPhaseOne", Scene);
            Assert.False(CampaignDifficulty.Hard);
            // A Normal new mission leaves Hard off and does not ask to continue a save.
            Assert.False(CampaignSaveStore.ContinueRequested);
        }

        [Fact]
        public void HardNeedsThreeConfirmationsAndCanBeLeft()
        {
            Start();
            Run("click newMission", "click hard");
            Assert.Equal("Уверен, инженер?", Text("question"));
            Run("click confirm");
            Assert.Equal("Точно справишься сам?", Text("question"));
            // Back from the second question returns to the difficulty choice, which still lists
            // the normal button. Escape there closes the whole choice.
            Run("click back");
            Assert.Null(Text("question"));
            Assert.Contains("[normal]", Screen());
            Run("key escape", "wait 0.1");
            Assert.DoesNotContain("[normal]", Screen());
            // Escape during the first Hard question also returns to the difficulty choice, and
            // cancel then closes it.
            Run("click newMission", "click hard", "key escape", "wait 0.1");
            Assert.Contains("[normal]", Screen());
            Run("click cancel");
            Assert.DoesNotContain("[normal]", Screen());
            Run("click newMission", "click hard", "click confirm", "click confirm");
            Assert.Equal("Начать хард", Text("confirmLabel"));
            // Once Hard is started, the escape pressed during loading no longer cancels it: the
            // scene loads with Hard on.
            Run("click confirm", "key escape", "wait 1");
            Assert.True(CampaignDifficulty.Hard);
            Assert.Equal("LunarPhaseOne", Scene);
        }

        [Fact]
        public void ContinueIsEnabledOnlyWithASaveAndRestoresIt()
        {
            Start();
            // The button is listed with a disabled marker when no save exists. After a save is
            // written and the menu restarted, the button name is followed directly by a newline.
            Assert.Contains("[continueMission] (disabled)", Screen());
            CampaignSaveStore.Write(new CampaignSave { hardMode = true, stage = 1, blocks = 5, buildings = new BuildingSave[0] });
            Start();
            Assert.Contains("[continueMission]\n", Screen().Replace("\r", ""));
            Run("click continueMission");
            Assert.True(CampaignSaveStore.ContinueRequested);
            Run("wait 1");
            Assert.Equal("LunarPhaseOne", Scene);
            // Continuing takes Hard from the save's hardMode and restores the five blocks.
            Assert.True(CampaignDifficulty.Hard);
            Assert.Equal(5, One<PhaseOneController>().Blocks);
        }

        [Fact]
        public void CreditsRollScrollStopAndSwitch()
        {
            Start();
            Run("click credits");
            Assert.StartsWith("<b>Лунная база</b>", Text("text"));
            Assert.Equal("Музыка и материалы", Text("sourcesLabel"));
            // After 1.5 s the roll has not moved.
            Run("wait 1.5");
            var scroll = One<UnityEngine.UI.ScrollRect>();
            Assert.Equal(1f, scroll.verticalNormalizedPosition, 3);
            Run("wait 2");
            float rolling = scroll.verticalNormalizedPosition;
            float extent = Host.Find<TMPro.TMP_Text>("text", null).rectTransform.rect.height - scroll.viewport.rect.height;
            // In all, 3.5 s pass, but the expected travel is 26 × 1.5 units. The roll therefore
            // covers only 1.5 s and starts 2 s in, normalised by the scrollable extent. For
            // example, an extent of 390 gives 1 - 39 / 390 = 0.9.
            Assert.Equal(1f - 26f * 1.5f / extent, rolling, 2);
            // A manual scroll stops the roll: a second later the position is unchanged.
            Run("scroll -1", "wait 1");
            Assert.Equal(rolling, scroll.verticalNormalizedPosition, 2);
            Run("click sources");
            Assert.StartsWith("Музыка и материалы", Text("text"));
            Assert.Equal("Команда игры", Text("sourcesLabel"));
            Run("key escape", "wait 0.1");
            Assert.Null(Text("text"));
            Assert.False(CreditsRollView.Visible);
            Run("click credits", "click close");
            Assert.Null(Text("text"));
            Run("click credits", "click menu", "wait 1");
            Assert.Equal("LunarMenu", Scene);
            // Leaving the credits through the menu button restores timeScale to 1.
            Assert.Equal(1f, Time.timeScale);
        }

        [Fact]
        public void QuitEndsTheHost()
        {
            Start();
            // Execute returns false once quit ends the host.
            Assert.False(Host.Execute("click quit", new StringWriter()));
        }

        [Fact]
        public void SandboxButtonOpensThePrototype()
        {
            Start();
            Run("click sandbox", "wait 1");
            Assert.Equal("LunarPrototype", Scene);
            Run("click menu", "wait 1");
            Assert.Equal("LunarMenu", Scene);
        }

        [Fact]
        public void RadioRemembersPowerAndChangesStation()
        {
            Start();
            string first = Text("station");
            Assert.StartsWith("Радио · ", first);
            Run("click radio.next");
            string second = Text("station");
            Assert.NotEqual(first, second);
            // After 91 s the station changes without any click.
            Run("wait 91");
            Assert.NotEqual(second, Text("station"));
            Run("click power");
            Assert.Equal("Радио · Радио выключено", Text("station"));
            // Power-off is kept across a fresh start of the menu.
            Start();
            Assert.Equal("Радио · Радио выключено", Text("station"));
            Run("click power");
            Assert.NotEqual("Радио · Радио выключено", Text("station"));
        }
    
        [Fact]
        public void CommsLinesDuckTheMusic()
        {
            Start("LunarPhaseOne");
            Run(CampaignPlay.Landing);
            string station = Text("station").Substring("Радио · ".Length);
            // The playing music source is found by matching its clip name to the station label.
            AudioSource music = Object.FindObjectsOfType<AudioSource>().Single(source => source.isPlaying && source.clip.name == station);
            Assert.StartsWith("rad01", Text("line"));
            Run("wait 1");
            // While a comms line plays, music drops to at most 0.22 of its 0.32 level. Six seconds
            // later it is back at 0.32.
            Assert.InRange(music.volume, .01f, .32f * .22f + .001f);
            Run("wait 6");
            Assert.Equal(.32f, music.volume, 3);
        }
    }
}
