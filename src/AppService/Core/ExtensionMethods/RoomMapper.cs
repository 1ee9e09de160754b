namespace AppService.Core.ExtensionMethods
{
    public static class RoomMapper
    {
        /// <summary>
        /// The room type number of a queue row, as the queue DTO carries it.
        /// </summary>
        public static int MapFromRoomType(int roomType)
        {
            return roomType;
        }
    }
}
