/*
 * Lists the one-byte command, response and status codes of the peripheral transfer protocol;
 * TransferProvider casts the first byte of an incoming frame to this type to decide how to buffer
 * it.
 */
namespace Arc.Communication.Uwp.PeripheralMode;

public enum TransferCommands : byte
{
    RequestProtocolVersion = 32, // Item 1
    /// <summary>
    /// Most response codes are the request code plus 128, for example 32 and 160 or 49 and 177; the
    /// device ID pair, 85 and 185, does not follow that pattern.
    /// </summary>
    ResponseProtocolVersion = 160,
    RequestDeviceName = 48, // Item 2
    ResponseDeviceName = 176,
    RequestDeviceId = 85, // Item 3
    ResponseDeviceId = 185,
    RequestFileListCount = 53, // Item 4
    ResponseFileListCount = 181,
    FileTypeDoesNotExist = 255, // Item 5
    RequestFileListNames = 54, // Item 6
    ResponseFileListNames = 182,
    RequestFileListNamesWithAttributes = 56, // Item 7
    ResponseFileListNamesWithAttributes = 184,
    RequestFileSize = 55, // Item 8
    ResponseFileSize = 183,

    RequestFileTransferMobileToPc = 49, // Item 9
    Response1FileTransferMobileToPc = 177,
    ErrorResponse1FileTransferMobileToPc = 179, // Error Response1
    FileNotFoundErrorResponse1FileTransferMobileToPc = 1, // Error File not Found
    IoExceptionErrorResponse1FileTransferMobileToPc = 2, // IO exception

    /// <summary>
    /// Shares the value 177 with Response1FileTransferMobileToPc, so the two compare equal and any
    /// check against one matches the other.
    /// </summary>
    Response2FileTransferMobileToPc = 177, // Item 10
    /// <summary>
    /// Status members reuse values such as 0, 1 and 255 that other members also carry, so a byte
    /// cast to this enum cannot tell which of them was meant.
    /// </summary>
    StatusSuccessResponse2FileTransferMobileToPc = 0,
    StatusWindowFailedResponse2FileTransferMobileToPc = 1,

    RequestGetFileHash = 50, // Item 11
    ResponseGetFileHash = 178,
    FileNotFoundGetFileHashResponse = 255,

    RequestDeleteFileOnMobile = 64, // Item 12
    ResponseDeleteFileOnMobile = 192,
    SuccessResponseDeleteFileOnMobile = 0,
    FileNotFoundResponseDeleteFileOnMobile = 255,
    FailedResponseDeleteFileOnMobile = 240,

    RequestFileTransferPcToMobile = 80, // Item 13
    Response1FileTransferPcToMobile = 208,
    StatusReadyResponse1FileTransferPcToMobile = 0,
    StatusOverrideResponse1FileTransferPcToMobile = 16,
    StatusErrorResponse1FileTransferPcToMobile = 255,

    Response2FileTransferPcToMobile = 81,

    Response3FileTransferPcToMobile = 209, // Item 14
    StatusSuccessResponse3FileTransferPcToMobile = 0,
    StatusWindowFailedResponse3FileTransferPcToMobile = 1,

    RequestSendFileHash = 82, // Item 15 - overriding file hash
    ResponseSendFileHash = 210,
    StatusMatchResponseSendFileHash = 0,
    StatusNoMatchResponseSendFileHash = 1
}
