// Stands in for the SmartFoxServer 2X client API: user and room variables (Sfs2X.Entities.Variables).
using Sfs2X.Entities.Data;

namespace Sfs2X.Entities.Variables
{
    /// <summary>
    /// Sfs2X's interface also has Type, IsNull, GetValue, GetDoubleValue and GetSFSArrayValue,
    /// which this stub leaves out.
    /// </summary>
    public interface UserVariable
    {
        string Name { get; }
        int GetIntValue();
        bool GetBoolValue();
        string GetStringValue();
        ISFSObject GetSFSObjectValue();
    }

    public interface RoomVariable : UserVariable
    {
    }

    public class SFSUserVariable : UserVariable
    {
        internal readonly object value;

        public SFSUserVariable(string name, object value)
        {
            Name = name;
            this.value = value;
        }

        public string Name { get; }
        public int GetIntValue() => (int)value;
        public bool GetBoolValue() => (bool)value;
        public string GetStringValue() => (string)value;
        public ISFSObject GetSFSObjectValue() => (ISFSObject)value;
    }

    public class SFSRoomVariable : SFSUserVariable, RoomVariable
    {
        public SFSRoomVariable(string name, object value) : base(name, value)
        {
        }
    }
}
