/*
 * Stores, deletes and links files in an S3-compatible object store through the AWS SDK. It uses
 * path-style addressing against a configured service URL and one bucket named in configuration.
 * Uploads check that the bucket exists by listing all buckets and create it if missing. They then
 * buffer the form file in memory, put it under a key, and return a pre-signed HTTPS link valid for
 * one hour. GetObject hands out a ten-minute link. Most failures are turned into
 * FileUploadResponseType with StatusCode 500 and the exception message instead of being thrown.
 */
using Amazon.S3;
using Amazon.S3.Model;

namespace e_signature_dotnet.Utils.ObjectStorage
{
    public class ObjectStorageService : IObjectStorageService
    {
        /// <summary>
        /// Holds the configuration key that is looked up, not the bucket name itself.
        /// </summary>
        private const string BUCKETNAME = @"ObjectStorageConnection:BucketName";
        private readonly AmazonS3Config _config;
        private readonly AmazonS3Client _client;

        private readonly string _bucketName;

        public ObjectStorageService(IConfiguration iConfiguration)
        {

            // ForcePathStyle builds URLs as service-url/bucket/key instead of bucket-name
            // subdomains. DisableHostPrefixInjection likewise stops the SDK from prepending host
            // prefixes to the endpoint.
            _config = new AmazonS3Config { ServiceURL = iConfiguration["ObjectStorageConnection:ObjectURL"], DisableHostPrefixInjection = true, ForcePathStyle = true };
            _client = new
            AmazonS3Client(iConfiguration["ObjectStorageConnection:ClientAccessKey"],
            iConfiguration["ObjectStorageConnection:ClientSecretKey"],
            _config);
            // The null-forgiving operator only silences the compiler. A missing key still leaves
            // the field null and makes later requests fail.
            _bucketName = iConfiguration[BUCKETNAME]!;
        }

        /// <summary>
        /// Returns a link signed locally by the SDK. It expires ten minutes from now, and no
        /// request is made, so a missing object is only discovered when the link is used.
        /// </summary>
        public string GetObject(string filePath)
        {
            var request = new GetPreSignedUrlRequest
            {
                BucketName = _bucketName,
                Key = filePath,
                Expires = DateTime.UtcNow.AddMinutes(10),
                Protocol = Protocol.HTTPS
            };
            return _client.GetPreSignedURL(request);
        }
        /// <summary>
        /// Stores the file under the key filePath + "/" + fileName. For example, "docs/42" and
        /// "a.pdf" give "docs/42/a.pdf".
        /// </summary>
        public async Task<FileUploadResponseType> CreateObject(string filePath, IFormFile file, string fileName, string? type = null)
        {
            var responseType = new FileUploadResponseType();
            // The bucket check and creation run before the try block. Errors from listing or
            // creating the bucket propagate to the caller instead of becoming a 500 response.
            if (!await CheckBucket(_bucketName))
            {
                await _client.PutBucketAsync(_bucketName);
            }
            try
            {

                using (var newMemoryStream = new MemoryStream())
                {
                    // The whole upload is copied into memory before sending, so memory use grows
                    // with file size.
                    await file.CopyToAsync(newMemoryStream);
                    var request = new PutObjectRequest
                    {
                        BucketName = _bucketName,
                        Key = filePath + "/" + fileName,
                    };

                    // Content type rules: null uses the form file's type, and "Create" forces
                    // "video/webm". Any other non-null value leaves ContentType unset.
                    if (type != null)
                    {
                        if (type == "Create")
                        {
                            request.ContentType = "video/webm";
                        }
                    }
                    else
                    {
                        request.ContentType = file.ContentType;
                    }
                    request.InputStream = newMemoryStream;
                    var response = await _client.PutObjectAsync(request);

                    // The returned link is signed for one hour and points at the key just written.
                    var requestUrl = new GetPreSignedUrlRequest
                    {
                        BucketName = _bucketName,
                        Key = filePath + "/" + fileName,
                        Expires = DateTime.UtcNow.AddHours(1),
                        Protocol = Protocol.HTTPS
                    };
                    responseType.FilePath = _client.GetPreSignedURL(requestUrl);
                }
                // 200 is set only after both the put and the link generation have succeeded.
                responseType.StatusCode = 200;
                return responseType;
            }
            catch (Exception ex)
            {
                // Any upload failure becomes a 500 carrying the exception message, with FilePath
                // left unset.
                var error = new FileUploadResponseType
                {
                    StatusCode = 500,
                    Message = ex.Message
                };
                return error;
            }
        }

        /// <summary>
        /// Same flow as the other upload overload, but the caller supplies the complete key and the
        /// content type always comes from the form file.
        /// </summary>
        public async Task<FileUploadResponseType> CreateObject(string filePathAndName, IFormFile file)
        {
            var responseType = new FileUploadResponseType();
            if (!await CheckBucket(_bucketName))
            {
                await _client.PutBucketAsync(_bucketName);
            }
            try
            {

                using (var newMemoryStream = new MemoryStream())
                {
                    await file.CopyToAsync(newMemoryStream);
                    var request = new PutObjectRequest
                    {
                        BucketName = _bucketName,
                        Key = filePathAndName,
                    };


                    request.ContentType = file.ContentType;
                    request.InputStream = newMemoryStream;
                    var response = await _client.PutObjectAsync(request);

                    var requestUrl = new GetPreSignedUrlRequest
                    {
                        BucketName = _bucketName,
                        Key = filePathAndName,
                        Expires = DateTime.UtcNow.AddHours(1),
                        Protocol = Protocol.HTTPS
                    };
                    responseType.FilePath = _client.GetPreSignedURL(requestUrl);
                }
                responseType.StatusCode = 200;
                return responseType;
            }
            catch (Exception ex)
            {
                var error = new FileUploadResponseType
                {
                    StatusCode = 500,
                    Message = ex.Message
                };
                return error;
            }
        }
        /// <summary>
        /// Deletes the key filePath + "/" + fileName. Existence is not checked first, so a 200
        /// means only that the delete call did not throw.
        /// </summary>
        public async Task<FileUploadResponseType> RemoveObject(string filePath, string fileName)
        {
            try
            {
                var responseType = new FileUploadResponseType();
                var deleteObjectMessage = new DeleteObjectRequest
                {
                    BucketName = _bucketName,
                    Key = filePath + "/" + fileName
                };
                await _client.DeleteObjectAsync(deleteObjectMessage);
                responseType.StatusCode = 200;
                responseType.Message = @"File removed successfully";
                return responseType;
            }
            catch (Exception ex)
            {
                var error = new FileUploadResponseType
                {
                    StatusCode = 500,
                    Message = ex.Message
                };
                return error;
            }
        }
        /// <summary>
        /// Same as the two-part delete, but it takes the complete key as given.
        /// </summary>
        public async Task<FileUploadResponseType> RemoveObject(string filePathAndName)
        {
            try
            {
                var responseType = new FileUploadResponseType();
                var deleteObjectMessage = new DeleteObjectRequest
                {
                    BucketName = _bucketName,
                    Key = filePathAndName
                };
                await _client.DeleteObjectAsync(deleteObjectMessage);
                responseType.StatusCode = 200;
                responseType.Message = @"File removed successfully";
                return responseType;
            }
            catch (Exception ex)
            {
                var error = new FileUploadResponseType
                {
                    StatusCode = 500,
                    Message = ex.Message
                };
                return error;
            }
        }

        /// <summary>
        /// Reports 404 when no bucket of that name is listed, 200 after deletion, and 500 with the
        /// message if the delete call throws. S3 refuses to delete a bucket that still holds
        /// objects.
        /// </summary>
        public async Task<FileUploadResponseType> RemoveBucket(string name)
        {
            try
            {
                var responseType = new FileUploadResponseType();
                if (!await CheckBucket(name))
                {
                    responseType.StatusCode = 404;
                    responseType.Message = "No such bucket found.";
                    return responseType;
                }
                await _client.DeleteBucketAsync(name);
                responseType.StatusCode = 200;
                responseType.Message = "Bucket removed successfully.";
                return responseType;
            }
            catch (Exception ex)
            {
                var error = new FileUploadResponseType
                {
                    StatusCode = 500,
                    Message = ex.Message
                };
                return error;
            }
        }
        // To check if our bucket exists or not.
        private async Task<bool> CheckBucket(string name)
        {
            var listResponse = await _client.ListBucketsAsync();

            var list = listResponse.Buckets.ToList();

            var bucket = list.Where(t => t.BucketName == name).FirstOrDefault();
            if (bucket == null)
            {
                return false;
            }
            return true;

        }

    }
}
