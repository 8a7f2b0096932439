/*
 * Checks that an input command survives a trip through InputCommandSerializer, and that the
 * button-edge helpers compare a current command with the previous one. RoundTrip calls the same
 * Serialize method twice, first with a writer and then with a reader, so one method handles both
 * directions through its ref argument.
 */
using System.IO;
using GameLogic.ServerCommands;
using GameLogic.Utility;
using Xunit;

namespace Tests.GameLogic
{
    public class InputCommandSerializerTests
    {
        static InputCommand RoundTrip(InputCommand command)
        {
            var writer = new BitStreamWriter(new MemoryStream());
            // The command goes in by ref. The writer overload reads fields from it, and the reader
            // overload fills them in.
            InputCommandSerializer.Serialize(writer, ref command);
            var reader = new BitStreamReader(writer.GetFullStream());
            var read = new InputCommand();
            InputCommandSerializer.Serialize(reader, ref read);
            return read;
        }

        [Fact]
        public void CommandsComeBackWithTheirTicksStickButtonsAndEdges()
        {
            var last = new InputCommand { inputID = 5, deltaTime = 1f / 60f, clientSimTick = 41, serverSimTick = 40, left = true };
            var current = new InputCommand
            {
                inputID = 5, deltaTime = 1f / 60f, clientSimTick = 42, serverSimTick = 41,
                leftAnalogX = -0.5f, leftAnalogY = 1f, throttle = 0.75f, action = true, down = true, emote = true,
            };

            InputCommand readLast = RoundTrip(last);
            InputCommand read = RoundTrip(current);

            Assert.Equal(5, read.inputID);
            Assert.Equal(42u, read.clientSimTick);
            Assert.Equal(41u, read.serverSimTick);
            // Compared to 5 decimals for deltaTime and 2 for the stick, so the values are allowed
            // to come back rounded.
            Assert.Equal(1f / 60f, read.deltaTime, 5);
            Assert.Equal(-0.5f, read.leftAnalogX, 2);
            Assert.Equal(1f, read.leftAnalogY);
            Assert.Equal(0.75f, read.throttle);
            // The emote flag set before writing is read back through alertOrEmote.
            Assert.True(read.action && read.down && read.alertOrEmote && !read.left && !read.right && !read.secondaryAction);
            Assert.True(read.IsValid());
            // A default-constructed command must fail IsValid, so zeroed input is told apart from
            // a real one.
            Assert.False(new InputCommand().IsValid());
            // Jump, the primary action and submit are one button; left was let go.
            Assert.True(InputCommand.ButtonPressed(InputCommand.Btn.JUMP, read, readLast));
            Assert.True(InputCommand.ButtonPressed(InputCommand.Action.PrimaryAction, read, readLast));
            Assert.True(InputCommand.ButtonReleased(InputCommand.Flags.Left, read, readLast));
            // Passing the same command as both current and previous gives no edge, even for a held
            // button.
            Assert.False(InputCommand.ButtonPressed(InputCommand.Flags.Left, readLast, readLast));
        }
    }
}
