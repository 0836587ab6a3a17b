/*
 * Flag set of a client's permissions. Most features have a send flag and a receive flag, while
 * desktop_sharing and recording have one flag each. It holds no logic of its own.
 */
namespace MelroLor
{
    public class ClientRights
    {
        public bool chat_send { get; set; }
        public bool chat_rcv { get; set; }
        public bool slide_show_send { get; set; }
        public bool slide_show_rcv { get; set; }
        public bool white_board_send { get; set; }
        public bool white_board_rcv { get; set; }
        public bool file_transfer_send { get; set; }
        public bool file_transfer_rcv { get; set; }
        public bool desktop_sharing { get; set; }
        public bool recording { get; set; }
        public bool audio_send { get; set; }
        public bool audio_rcv { get; set; }
        public bool video_send { get; set; }
        public bool video_rcv { get; set; }
    }
}
