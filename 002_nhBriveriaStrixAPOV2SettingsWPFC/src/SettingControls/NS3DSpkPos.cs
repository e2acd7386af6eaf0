/*
 * Named set of eight 7.1 speaker-position values, one per channel, fixed at construction.
 * SetSettings writes each value to the matching speaker-position setting in a handler's list.
 * IsNS3DSpkPosSelected reports whether those settings currently hold exactly this object's values.
 * Both methods map each setting to a channel by its enum id and throw for any other id, so the
 * handler passed in must list only speaker-position settings. ToString returns the name, which is
 * what a list control shows for an item with no template.
 */
namespace ZaldeNix
{
    public class NS3DSpkPos
    {
        /// <summary>
        /// The fields have getters only and are assigned only in the constructor, so an instance
        /// never changes after creation.
        /// </summary>
        private string name;
        private float channelPositionFrontLeft71;
        private float channelPositionFrontRight71;
        private float channelPositionCenter71;
        private float channelPositionSubWoofer71;
        private float channelPositionRearLeft71;
        private float channelPositionRearRight71;
        private float channelPositionSideLeft71;
        private float channelPositionSideRight71;

        public string Name
        {
            get { return name; }
        }
        public float ChannelPositionFrontLeft71
        {
            get { return channelPositionFrontLeft71; }
        }
        public float ChannelPositionFrontRight71
        {
            get { return channelPositionFrontRight71; }
        }
        public float ChannelPositionCenter71
        {
            get { return channelPositionCenter71; }
        }
        public float ChannelPositionSubWoofer71
        {
            get { return channelPositionSubWoofer71; }
        }
        public float ChannelPositionRearLeft71
        {
            get { return channelPositionRearLeft71; }
        }
        public float ChannelPositionRearRight71
        {
            get { return channelPositionRearRight71; }
        }
        public float ChannelPositionSideLeft71
        {
            get { return channelPositionSideLeft71; }
        }
        public float ChannelPositionSideRight71
        {
            get { return channelPositionSideRight71; }
        }


        /// <summary>
        /// Arguments go in the order front left, front right, center, subwoofer, rear left, rear
        /// right, side left, side right. All eight are plain floats, so two swapped values still
        /// compile.
        /// </summary>
        public NS3DSpkPos(string name,
            float channelPositionFrontLeft71,
            float channelPositionFrontRight71,
            float channelPositionCenter71,
            float channelPositionSubWoofer71,
            float channelPositionRearLeft71,
            float channelPositionRearRight71,
            float channelPositionSideLeft71,
            float channelPositionSideRight71
        )
        {
            this.name = name;
            this.channelPositionFrontLeft71 = channelPositionFrontLeft71;
            this.channelPositionFrontRight71 = channelPositionFrontRight71;
            this.channelPositionCenter71 = channelPositionCenter71;
            this.channelPositionSubWoofer71 = channelPositionSubWoofer71;
            this.channelPositionRearLeft71 = channelPositionRearLeft71;
            this.channelPositionRearRight71 = channelPositionRearRight71;
            this.channelPositionSideLeft71 = channelPositionSideLeft71;
            this.channelPositionSideRight71 = channelPositionSideRight71;
        }

        public override string ToString()
        {
            return name;
        }

        /// <summary>
        /// Walks the handler's setting list in order and writes each entry from the field that
        /// matches its id.
        /// </summary>
        public void SetSettings(SettingsHandler sHandler)
        {
            // Starts at the enum's default value; GetSetting overwrites it before each switch.
            NahimicSettingsControlLib.ENahimicSetting nsSetting = new NahimicSettingsControlLib.ENahimicSetting();
            foreach (NahimicSettingsControlLib.INSSetting nsSettingImplem in sHandler.NSSettingList)
            {
                // Reads which setting this entry is, so the switch can choose the channel.
                nsSettingImplem.GetSetting(ref nsSetting);

                switch (nsSetting)
                {
                    case (NahimicSettingsControlLib.ENahimicSetting)NahimicSettingsControlLib.Enum.ENahimicSetting.KS_SPEAKER_POS_FRONTLEFT:
                        nsSettingImplem.SetFloatSetting(this.ChannelPositionFrontLeft71);

                        break;
                    // The FRONRIGHT spelling is the library's enum member name and is matched as
                    // it stands.
                    case (NahimicSettingsControlLib.ENahimicSetting)NahimicSettingsControlLib.Enum.ENahimicSetting.KS_SPEAKER_POS_FRONRIGHT:
                        nsSettingImplem.SetFloatSetting(this.ChannelPositionFrontRight71);

                        break;
                    case (NahimicSettingsControlLib.ENahimicSetting)NahimicSettingsControlLib.Enum.ENahimicSetting.KS_SPEAKER_POS_CENTER:
                        nsSettingImplem.SetFloatSetting(this.ChannelPositionCenter71);

                        break;
                    case (NahimicSettingsControlLib.ENahimicSetting)NahimicSettingsControlLib.Enum.ENahimicSetting.KS_SPEAKER_POS_SUBWOOFER:
                        nsSettingImplem.SetFloatSetting(this.ChannelPositionSubWoofer71);

                        break;
                    case (NahimicSettingsControlLib.ENahimicSetting)NahimicSettingsControlLib.Enum.ENahimicSetting.KS_SPEAKER_POS_REARLEFT:
                        nsSettingImplem.SetFloatSetting(this.ChannelPositionRearLeft71);

                        break;
                    case (NahimicSettingsControlLib.ENahimicSetting)NahimicSettingsControlLib.Enum.ENahimicSetting.KS_SPEAKER_POS_REARRIGHT:
                        nsSettingImplem.SetFloatSetting(this.ChannelPositionRearRight71);

                        break;
                    case (NahimicSettingsControlLib.ENahimicSetting)NahimicSettingsControlLib.Enum.ENahimicSetting.KS_SPEAKER_POS_SIDELEFT:
                        nsSettingImplem.SetFloatSetting(this.ChannelPositionSideLeft71);

                        break;
                    case (NahimicSettingsControlLib.ENahimicSetting)NahimicSettingsControlLib.Enum.ENahimicSetting.KS_SPEAKER_POS_SIDERIGHT:
                        nsSettingImplem.SetFloatSetting(this.ChannelPositionSideRight71);

                        break;
                    // An unknown id throws after the earlier entries in the list have already been
                    // written, so a failure can leave the speaker layout partly updated.
                    default:
                        throw new System.Exception("Unkwoned Setting");
                }
            }
        }

        /// <summary>
        /// Returns true only when every speaker-position entry equals this object's value for that
        /// channel.
        /// </summary>
        public bool IsNS3DSpkPosSelected(SettingsHandler sHandler)
        {
            // Starts true, so an empty setting list reports the position set as selected.
            bool bRes = true;

            NahimicSettingsControlLib.ENahimicSetting nsSetting = new NahimicSettingsControlLib.ENahimicSetting();
            float fSetting;
            foreach (NahimicSettingsControlLib.INSSetting nsSettingImplem in sHandler.NSSettingList)
            {
                // After the first mismatch, the remaining entries are not read at all, so an
                // unknown id later in the list does not throw.
                if (bRes)
                {
                    nsSettingImplem.GetSetting(ref nsSetting);
                    // The float is read before the id is checked, so an entry with an unknown id
                    // is read and then throws.
                    nsSettingImplem.GetFloatSetting(out fSetting);

                    switch (nsSetting)
                    {
                        case (NahimicSettingsControlLib.ENahimicSetting)NahimicSettingsControlLib.Enum.ENahimicSetting.KS_SPEAKER_POS_FRONTLEFT:
                            // Floats are compared exactly: a stored 0.50001 against a preset 0.5
                            // counts as a mismatch.
                            if (ChannelPositionFrontLeft71 != fSetting)
                            {
                                bRes = false;
                            }

                            break;
                        case (NahimicSettingsControlLib.ENahimicSetting)NahimicSettingsControlLib.Enum.ENahimicSetting.KS_SPEAKER_POS_FRONRIGHT:
                            if (ChannelPositionFrontRight71 != fSetting)
                            {
                                bRes = false;
                            }

                            break;
                        case (NahimicSettingsControlLib.ENahimicSetting)NahimicSettingsControlLib.Enum.ENahimicSetting.KS_SPEAKER_POS_CENTER:
                            if (ChannelPositionCenter71 != fSetting)
                            {
                                bRes = false;
                            }

                            break;
                        case (NahimicSettingsControlLib.ENahimicSetting)NahimicSettingsControlLib.Enum.ENahimicSetting.KS_SPEAKER_POS_SUBWOOFER:
                            if (ChannelPositionSubWoofer71 != fSetting)
                            {
                                bRes = false;
                            }

                            break;
                        case (NahimicSettingsControlLib.ENahimicSetting)NahimicSettingsControlLib.Enum.ENahimicSetting.KS_SPEAKER_POS_REARLEFT:
                            if (ChannelPositionRearLeft71 != fSetting)
                            {
                                bRes = false;
                            }

                            break;
                        case (NahimicSettingsControlLib.ENahimicSetting)NahimicSettingsControlLib.Enum.ENahimicSetting.KS_SPEAKER_POS_REARRIGHT:
                            if (ChannelPositionRearRight71 != fSetting)
                            {
                                bRes = false;
                            }

                            break;
                        case (NahimicSettingsControlLib.ENahimicSetting)NahimicSettingsControlLib.Enum.ENahimicSetting.KS_SPEAKER_POS_SIDELEFT:
                            if (ChannelPositionSideLeft71 != fSetting)
                            {
                                bRes = false;
                            }

                            break;
                        case (NahimicSettingsControlLib.ENahimicSetting)NahimicSettingsControlLib.Enum.ENahimicSetting.KS_SPEAKER_POS_SIDERIGHT:
                            if (ChannelPositionSideRight71 != fSetting)
                            {
                                bRes = false;
                            }

                            break;
                        default:
                            // Reached only while every earlier entry has matched.
                            throw new System.Exception("Unkwoned Setting");
                    }
                }
            }

            return bRes;
        }

    }
}
