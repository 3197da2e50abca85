using System;

namespace BusinessFacade.Model
{
    /// <summary>
    /// A filter that cellViewer applied to PreviousImage and saved as NewImage.
    /// </summary>
    public class ImageVersion
    {
        #region Properties

        public DbImage PreviousImage { get; set; }
        public DbImage NewImage { get; set; }
        public DateTime Time { get; set; }
        public Command AppliedCommand { get; set; }

        #endregion

        /// <summary>
        /// The line the Image History lists show.
        /// </summary>
        public override string ToString()
        {
            return string.Format("{0}: {1} ({2} -> {3})", Time, AppliedCommand.Type, PreviousImage.Name, NewImage.Name);
        }
    }

    public class Command
    {
        public Command(CommandType type)
        {
            Type = type;
        }

        public CommandType Type { get; private set; }
    }
}
