using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace Gallerel.Libraries.Contracts.LogApi.Data
{
    /// <summary>
    /// Type of endpoint from which the event originated from.
    /// # 0-19    System Reserved
    ///      10-19 System Reserved DB related
    /// # 20-29   AppFabric
    ///      20-24 App Fabric on Premise
    ///      25-29 App Fabric in Cloud or Hybrid
    /// # 30-39   Azure
    /// # 40-49   IBM 
    /// # 50-59   WCF
    /// # 60-69   Endpoints on Premis
    ///      60-64 File
    ///      65-69 ???
    /// # 70-79   Endpoints in Azure
    /// # 80-89   Endpoints to other System
    /// # 90-99   System Reserved
    ///      94-99 More System Reserved DB related
    /// # 100-129 Reserved for coming use
    /// # 130-139 System Reserved
    /// # 140-199 Again... reserved for coming use
    /// # 200-209 JMS
    /// # 210-229 Coming use
    /// # 230-239 Azure
    /// # 240-249 Coming Use
    /// # 250-255 Amazon
    /// </summary>
    [DataContract]
    [Obsolete()]
    public enum EndPointType
    {
        /// <summary>
        /// Unknown
        /// </summary>
        [EnumMember]
        Unknown = 0,
        /// <summary>
        /// Microsoft BizTalk receive function
        /// </summary>
        [EnumMember]
        BizTalkReceive = 1,
        /// <summary>
        /// Microsoft BizTalk Send Port
        /// </summary>
        [EnumMember]
        BizTalkSend = 2,
        /// <summary>
        /// Microsoft BizTalk Dynamic Send
        /// </summary>
        [EnumMember]
        BizTalkDynamicSend = 3,
        /// <summary>
        /// Microsoft BizTalk Logical Receive
        /// </summary>
        [EnumMember]
        BizTalkLogicalReceive = 4,
        /// <summary>
        /// Microsoft BizTalk Logical Send
        /// </summary>
        [EnumMember]
        BizTalkLogicalSend = 5,
        /// <summary>
        /// Logging from an application using the .NET framework debugging and tracing library - log4net
        /// https://logging.apache.org/log4net/index.html
        /// </summary>
        [EnumMember]
        Log4Net = 9,
        /// <summary>
        /// Microsoft Microsoft Message Queueing (MSMQ) endpoint
        /// https://docs.microsoft.com/en-us/windows/win32/msmq/portal
        /// </summary>
        [EnumMember]
        MSMQ = 10,
        /// <summary>
        /// ActiveMQ endpoint
        /// http://activemq.apache.org/
        /// </summary>
        [EnumMember]
        ActiveMQ = 11,
        /// <summary>
        /// RabbitMQ endpoint
        /// https://www.rabbitmq.com/
        /// </summary>
        [EnumMember]
        RabbitMQ = 12,
        /// <summary>
        /// AMQP
        /// https://www.amqp.org/
        /// </summary>
        [EnumMember]
        AMQP = 13,
        /// <summary>
        /// AnypointMQ
        /// https://blogs.mulesoft.com/news/what-is-anypoint-mq-our-new-cloud-native-messaging-service/
        /// </summary>
        [EnumMember]
        AnypointMQ = 14,
        /// <summary>
        /// AppFabric
        /// </summary>
        [EnumMember]
        AppFabric = 20,
        /// <summary>
        /// Mulesoft
        /// </summary>
        [EnumMember]
        Mule = 25,
        /// <summary>
        /// MuleSoft CloudHub
        /// </summary>
        [EnumMember]
        CloudHub = 26,
        /// <summary>
        /// Windows AppFabric in Azure
        /// </summary>
        [EnumMember]
        AppFabricAzure = 30,
        /// <summary>
        /// WMQ old name
        /// </summary>
        [EnumMember]
        [Obsolete("Please use IBM MQ instead")]
        WMQ = 40,
        /// <summary>
        /// IBM MQ
        /// </summary>
        [EnumMember]
        IBMMQ = 40,
        /// <summary>
        /// IBM IntegrationBus
        /// </summary>
        [EnumMember]
        IBMIntegrationBus = 41,
        /// <summary>
        /// IBM Data Queue
        /// </summary>
        [EnumMember]
        IBMDataQueue = 42,
        /// <summary>
        /// IBM API Connect
        /// </summary>
        [EnumMember]
        IBMAPIConnect = 43,
        /// <summary>
        /// IBM DataPower Gateway
        /// </summary>
        [EnumMember]
        IBMDataPowerGateway = 44,
        /// <summary>
        /// IBM Event Streams
        /// </summary>
        [EnumMember]
        IBMEventStreams = 45,
        /// <summary>
        /// IBM Watson IoT Platform
        /// </summary>
        [EnumMember]
        IBMWatsonIoTPlatform = 46,
        /// <summary>
        /// IBM Cloud Functions
        /// </summary>
        IBMCloudFunctions = 47,
        /// <summary>
        /// IBM Db2
        /// </summary>
        [EnumMember]
        IBMDb2 = 48,
        /// <summary>
        /// IBM Sterling
        /// Renamed in API 1.3.0 from IBMSterlingFileGateway binding
        /// </summary>
        [EnumMember]
        IBMSterling = 49,
        /// <summary>
        /// Windows Communication Foundation
        /// </summary>
        [EnumMember]
        WCF = 50,
        /// <summary>
        /// File endpoint on local disk,  or network share
        /// </summary>
        [EnumMember]
        File = 60,
        /// <summary>
        /// Dropbox, Drop not conform to coding standard by intention.
        /// </summary>
        [EnumMember]
        Dropbox = 61,
        /// <summary>
        /// SMTP
        /// </summary>
        [EnumMember]
        Smtp = 65,
        /// <summary>
        /// Microsoft Azure Service Bus
        /// </summary>
        [EnumMember]
        MicrosoftAzureServiceBus = 70,
        /// <summary>
        /// Microsoft Azure API Management
        /// </summary>
        [EnumMember]
        MicrosoftAzureAPIManagement = 71,
        /// <summary>
        /// Microsoft Azure API Apps
        /// </summary>
        [EnumMember]
        MicrosoftAzureAPIApps = 72,
        /// <summary>
        /// Microsoft Azure Logic Apps
        /// </summary>
        [EnumMember]
        MicrosoftAzureLogicApps = 73,
        /// <summary>
        /// Microsoft Storage
        /// </summary>
        [EnumMember]
        MicrosoftAzureLogAudits = 74,
        /// <summary>
        /// Microsoft Azure Functions
        /// </summary>
        MicrosoftAzureFunctions = 75,
        /// <summary>
        /// FTP
        /// </summary>
        [EnumMember]
        FTP = 80,
        /// <summary>
        /// FTPS
        /// </summary>
        [EnumMember]
        FTPS = 81,
        /// <summary>
        /// SSH FTP (FTP over SSH, sftp command)
        /// </summary>
        [EnumMember]
        SFTP = 82,
        /// <summary>
        /// Connect:Direct
        /// </summary>
        [EnumMember]
        ConnectDirect = 83,
        /// <summary>
        /// http
        /// </summary>
        [EnumMember]
        HTTP = 85,
        /// <summary>
        /// https
        /// </summary>
        [EnumMember]
        HTTPS = 86,
        /// <summary>
        /// RESTful API Endpoints
        /// </summary>
        [EnumMember]
        RestAPI = 87,
        /// <summary>
        /// Web API Endpoints
        /// </summary>
        [EnumMember]
        WebAPI = 88,
        /// <summary>
        /// Generic Endpoint ODBC Connection
        /// </summary>
        [EnumMember]
        ODBC = 90,
        /// <summary>
        /// Generic Endpoint JDBC Connection
        /// </summary>
        [EnumMember]
        JDBC = 91,
        /// <summary>
        /// Generic SQLEndpoint
        /// </summary>
        [EnumMember]
        SQL = 92,
        /// <summary>
        /// Generic SQLEndpoint
        /// </summary>
        [EnumMember]
        Database = 93,
        /// <summary>
        /// SQL Server Integration Services (SSIS)
        /// </summary>
        [EnumMember]
        SSIS = 94,
        /// <summary>
        /// Amazon DynamoDB
        /// </summary>
        [EnumMember]
        AmazonDynamoDB = 95,
        /// <summary>
        /// Amazon S3
        /// </summary>
        [EnumMember]
        AmazonS3 = 96,
        /// <summary>
        /// PostgreSQL
        /// </summary>
        [EnumMember]
        PostgreSQL = 97,
        /// <summary>
        /// MLLP
        /// </summary>
        [EnumMember]
        MLLP = 130,
        /// <summary>
        /// Apache Kafka
        /// </summary>
        [EnumMember]
        ApacheKafka = 140,
        /// <summary>
        /// JMS
        /// </summary>
        [EnumMember]
        JMS = 200,
        /// <summary>
        /// Microsoft Azure Blob Storage
        /// </summary>
        [EnumMember]
        MicrosoftAzureBlobStorage = 230,
        /// <summary>
        /// Microsoft Azure File Shares Storage
        /// </summary>
        [EnumMember]
        MicrosoftAzureFileSharesStorage = 231,
        /// <summary>
        /// Microsoft Azure Queues Storage
        /// </summary>
        [EnumMember]
        MicrosoftAzureQueuesStorage = 232,
        /// <summary>
        /// Microsoft Azure Tables Storage
        /// /// </summary>
        [EnumMember]
        MicrosoftAzureTablesStorage = 233,
        /// <summary>
        /// Microsoft Azure Event Grid
        /// </summary>
        [EnumMember]
        MicrosoftAzureEventGrid = 235,
        /// <summary>
        /// Microsoft Azure Event Hubs
        /// </summary>
        [EnumMember]
        MicrosoftAzureEventHub = 236,
        /// <summary>
        /// Microsoft Azure Data Lake Storage
        /// Renamed in version 1.3.0 from "MicrosoftAzureDataLakeStorageGen2"
        /// </summary>
        [EnumMember]
        MicrosoftAzureDatalake = 240,
        /// <summary>
        /// Microsoft Azure Data Factory
        /// </summary>
        [EnumMember]
        MicrosoftAzureDataFactory = 241,
        /// <summary>
        /// Amazon AWS Lambda
        /// </summary>
        [EnumMember]
        AmazonLambda = 250,
        /// <summary>
        /// Amazon AWS Kinesis
        /// </summary>
        [EnumMember]
        AmazonKinesis = 251,
        /// <summary>
        /// MariaDB
        /// </summary>
        [EnumMember]
        MariaDB = 260,
        /// <summary>
        /// Microosft Azure CosmosDB
        /// </summary>
        [EnumMember]
        CosmosDB = 261,
        /// <summary>
        /// MySQL
        /// </summary>
        [EnumMember]
        MySQL = 262,
        /// <summary>
        /// IBMDB2
        /// </summary>
        [EnumMember]
        IBMDB2 = 48,
        /// <summary>
        /// Oracle Database
        /// </summary>
        [EnumMember]
        ORACLEDB = 300,
    }
}
