/*
 * Renders an administrator page that walks a log-database update through five collapsible steps,
 * as fixed markup whose behaviour runs in the browser under an AngularJS controller. The server
 * side only sets the title and layout, writes the breadcrumb and builds one link with the injected
 * URL helper. Every button, status line and generated command binds to controller scope members:
 * stopServices and startServices, setReadOnly and setReadOnlyOff, the settings and
 * sqlPackageParams objects, and the two command HTML strings. Movement between steps goes through
 * canClickNextStep and clickNextStep, called with step numbers 1 to 4. The injected helper
 * properties at the end must be set before ExecuteAsync runs.
 */
#pragma warning disable 1591

namespace AspNetCoreGeneratedDocument
{
    using System;
    using System.Linq;
    using System.Threading.Tasks;
    using Microsoft.AspNetCore.Mvc;

    /// <summary>
    /// Links this class to the view path, so a lookup of
    /// "/Views/Admin/LogDatabasesUpdateGuide.cshtml" resolves to it; the second attribute makes a
    /// metadata update during hot reload create a new type rather than patch this one in place.
    /// </summary>
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Views/Admin/LogDatabasesUpdateGuide.cshtml")]
    [global::System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute]
    internal sealed class Views_Admin_LogDatabasesUpdateGuide : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<string>
    {
        #pragma warning disable 1998
        /// <summary>
        /// Writes the whole page in one pass, in source order, into the page's output buffer;
        /// nothing is awaited, which is why the 1998 warning is switched off around it. The model
        /// type is string, and the markup below reads nothing from Model.
        /// </summary>
        public override async global::System.Threading.Tasks.Task ExecuteAsync()
        {
            // ViewBag is dynamic, so this Title entry is not checked at build time; a misspelt key
            // would only surface as a missing value wherever the entry is read.
            ViewBag.Title = "Log Database Update Guide";
            // The layout is applied after this body finishes rendering, so assigning it anywhere
            // inside ExecuteAsync has the same effect.
            Layout = "~/Views/Shared/_Layout.cshtml";
            // The root div attaches the AngularJS controller, and ng-init runs Init() once when
            // that element is compiled, before any step's bindings can show data.
            WriteLiteral("\r\n<div ng-controller=\"logDatabasesUpdateGuideController\" ng-init=\"Init()\">\r\n    ");
            // Write HTML-encodes a plain string and writes nothing for null. Breadcrumb markup
            // must therefore arrive as IHtmlContent to render as elements rather than as escaped
            // text.
            Write(ViewBag.Breadcrumb);
            // The first alert has ng-hide="true", so it shows "Loading..." only until AngularJS
            // compiles the page. The following div starts with the ng-hide class and has
            // ng-show="true", so the step cards stay hidden until the controller is live. This
            // keeps raw {{...}} bindings from ever being visible.
            WriteLiteral(@"
    <div class=""page-title-flex"">
        <div class=""page-title"">
            <i class=""fas fa-fw fa-database""></i> Log Database Update Guide
            <div class=""small"">Update Guide</div>
        </div>
    </div>
    <hr />
   
    <!--
        change logic of update all btn
        <br />if active db is updated and all other dbs are read only, allow update. else disable btn with tooltip
    -->
    <p class=""ml-1"" style=""max-width:600px;"">
        You must use the features on this page to update any and all log databases. Active and archive should be run separately, follow instructions in each step, step by step.
    </p>

    <div class=""alert alert-info mt-2 mb-0"" ng-hide=""true"">
        <i class=""far fa-fw fa-spin fa-code-commit""></i> Loading...
    </div>

    <div class=""ng-hide"" ng-show=""true"">
        <div class=""card manage-log-database-step"" id=""collapseParent_Step1"">
            <div class=""card-header"" role=""tab"" id=""headingOne"">
                <div class=""clickable");
            // These literal chunks are written back to back, and their split points fall inside
            // attribute values and words ("clickable" then the closing quote). An edit must keep
            // the joined text valid HTML, not each chunk on its own. Step 1 alone has
            // aria-expanded="true" and "collapse show", so it is the only panel open on load.
            WriteLiteral(@""" aria-expanded=""true""
                     href=""#collapse_Step1"" data-toggle=""collapse"" data-parent=""#collapseParent_Step1"">
                    <i class=""fal fa-fw fa-forward-step""></i> Step 1
                    <div class=""accordion-icon"">
                        <i class=""accordion-close fas fa-fw fa-chevron-right""></i>
                        <i class=""accordion-open fas fa-fw fa-chevron-down""></i>
                    </div>
                    <div class=""description small text-black-50"">
                        Stop Logging/Monitoring Services
                    </div>
                </div>
            </div>
            <div id=""collapse_Step1"" class=""collapse show"" role=""tabpanel"">
                <div class=""card-body"">
                    <p>It is recommended to turn the services off before starting, to make sure they aren't writing to the databases.</p>
                    <button ng-disabled=""stopButtonDisabled()""
                            title=""Stop the Logging and Monitor");
            // stopServices() is bound on click and stopButtonDisabled() gates the button. Both
            // service names and statuses read the same LoggingService and MonitoringService scope
            // objects that step 5 uses, so the two steps always show the same state.
            // getServiceStatus returns markup that ng-bind-html inserts as HTML.
            WriteLiteral(@"ing Service""
                            class=""btn btn-primary text-nowrap mr-2""
                            ng-click=""stopServices();"">
                        <i class=""far fa-fw fa-circle-stop""></i> Stop
                    </button>
                    <div class=""d-inline-block align-middle"">
                        <div class=""d-inline-block"">
                            {{LoggingService.Artifact.Name}} - <span ng-bind-html=""getServiceStatus(LoggingService.ServiceStatus)""></span>
                        </div><br />
                        <div class=""d-inline-block"">
                            {{MonitoringService.Artifact.Name}} - <span ng-bind-html=""getServiceStatus(MonitoringService.ServiceStatus)""></span>
                        </div>
                    </div><br />
                    <div class=""alert alert-danger mt-2 mb-0"" ng-show=""stopServiceError"">
                        <i class=""fas fa-circle-exclamation""></i> The services could not be stopped<br />
                      ");
            // The error box shows whenever stopServiceError is truthy; setting it back to a falsy
            // value hides it. The Next button is enabled only while canClickNextStep(1) returns
            // true, and clickNextStep(1) performs the move to the following step.
            WriteLiteral(@"  Error: {{stopServiceError}}
                    </div>
                </div>
                <div class=""card-footer"">
                    <button class=""btn btn-success btn-block"" style=""line-height:1;""
                            ng-disabled=""!canClickNextStep(1);"" ng-click=""clickNextStep(1);"">
                        Next
                        <span style=""margin-top:0; display:block; font-size:12px;""><i class='fas fa-chevron-down'></i></span>
                    </button>
                </div>
            </div>
        </div>

        <div class=""card mt-2 manage-log-database-step"" id=""collapseParent_Step2"">
            <div class=""card-header"" role=""tab"" id=""headingOne"">
                <div class=""collapsed clickable""
                     href=""#collapse_Step2"" data-toggle=""collapse"" data-parent=""#collapseParent_Step2"">
                    <i class=""fal fa-fw fa-forward-step""></i> Step 2
                    <div class=""accordion-icon"">
                        <i class=""accordio");
            // Each card's data-parent points at that card's own container rather than at a shared
            // parent. Opening one step's panel therefore never closes another, and several steps
            // can be open at once.
            WriteLiteral(@"n-close fas fa-fw fa-chevron-right""></i>
                        <i class=""accordion-open fas fa-fw fa-chevron-down""></i>
                    </div>
                    <div class=""description small text-black-50"">
                        Put all archive databases into read-only mode
                    </div>
                </div>
            </div>
            <div id=""collapse_Step2"" class=""collapse"" role=""tabpanel"">
                <div class=""card-body"">
                    <p>
                        You will need to set the archive databases to read-only mode during the update.
                        The active database will not be changed.
                    </p>
                    <button class=""btn btn-primary""
                            title=""Put all archive databases into read-only mode""
                            ng-click=""setReadOnly()"" ng-disabled=""readOnlyResult.loading"">
                        <span class=""fa-layers fa-fw"">
                            <i class=""fas f");
            // The button is disabled while readOnlyResult.loading is truthy, so a second click
            // cannot start another read-only request before the first reports back. ng-cloak keeps
            // the success and error boxes hidden until AngularJS has evaluated their ng-show
            // conditions.
            WriteLiteral(@"a-database""></i>
                            <i class=""fas fa-slash"" style=""color:black;"" data-fa-transform=""shrink-2 down-1 left-1""></i>
                            <i class=""fas fa-slash""></i>
                        </span>
                        Read Only
                    </button>
                    <div ng-cloak class=""alert alert-success mt-2 mb-0"" ng-show=""readOnlyResult.success"">
                        <i class=""fas fa-circle-check mt-2 mb-0""></i> The archive databases were set to read-only successfully.
                    </div>
                    <div ng-cloak class=""alert alert-danger mt-2 mb-0"" ng-show=""readOnlyResult.error"">
                        <i class=""fas fa-circle-exclamation""></i> The archive databases could not be set to read-only.<br />
                        Error: {{readOnlyResult.error}}
                    </div>

                    <!--
                    <br /> single button that puts all databases into read only
                    <br /> display numb");
            // Success and error are separate fields of readOnlyResult and are shown independently,
            // so the controller decides whether both can be set at once. Next for this step is
            // gated by canClickNextStep(2).
            WriteLiteral(@"er (x of 100 dbs) and update live
                    <br /> link to gallerel webclient manage log databases page
                    -->
                </div>
                <div class=""card-footer"">
                    <button class=""btn btn-success btn-block"" style=""line-height:1;""
                            ng-disabled=""!canClickNextStep(2);"" ng-click=""clickNextStep(2);"">
                        Next
                        <span style=""margin-top:0; display:block; font-size:12px;""><i class='fas fa-chevron-down'></i></span>
                    </button>
                </div>
            </div>
        </div>

        <div class=""card mt-2 manage-log-database-step"" id=""collapseParent_Step3"">
            <div class=""card-header"" role=""tab"" id=""headingOne"">
                <div class=""collapsed clickable""
                     href=""#collapse_Step3"" data-toggle=""collapse"" data-parent=""#collapseParent_Step3"">
                    <i class=""fal fa-fw fa-forward-step""></i> Step 3
          ");
            // Step 3 does not touch the databases. It gathers settings and shows copyable command
            // text, which the user runs outside the browser.
            WriteLiteral(@"          <div class=""accordion-icon"">
                        <i class=""accordion-close fas fa-fw fa-chevron-right""></i>
                        <i class=""accordion-open fas fa-fw fa-chevron-down""></i>
                    </div>
                    <div class=""description small text-black-50"">
                        Command line scripts
                    </div>
                </div>
            </div>
            <div id=""collapse_Step3"" class=""collapse"" role=""tabpanel"">
                <div class=""card-body"">
                    <div class=""alert alert-info"">
                        <i class=""far fa-circle-info""></i>
                        This process could use a lot of disk space. If needed, shrink the Log Databases after each update to release allocated disk space.
                    </div>

                    <div class=""alert alert-info"">
                        <i class=""far fa-circle-info""></i>
                        Make sure you are using the <a href=""https://aka.ms/dacfx-");
            // The DacFx link opens in a new tab; the span after it points to the system-parameter
            // page, where the executable location used by this feature is recorded.
            WriteLiteral(@"msi"" target=""_blank"">latest version of DACFX <i class=""fas fa-arrow-up-right-from-square""></i></a>.

                        <span>
                            If you install a new version of DACFX, be sure to
                            <a");
            // Builds the href attribute from two pieces: the encoded result of Url.Action,
            // followed by the literal suffix. For example, if Url.Action returns
            // "/Admin/SystemParameter", the link becomes
            // "/Admin/SystemParameter/SqlPackageExecutable".
            BeginWriteAttribute("href", " href=\"", 8654, "\"", 8720, 2);
            // The false flag marks this piece as a computed value, so it is HTML-encoded when
            // written.
            WriteAttributeValue("", 8661, Url.Action("SystemParameter", "Admin"), 8661, 38, false);
            // The true flag marks this suffix as literal text, written as is directly after the
            // action URL, with no separator added.
            WriteAttributeValue("", 8699, "/SqlPackageExecutable", 8699, 21, true);
            // Closes the quoted href value opened above; the literal that follows continues the
            // same anchor tag.
            EndWriteAttribute();
            // The settings card binds its inputs to scope objects that the controller reads when
            // it builds the commands. settings.dacpacPath holds the folder containing the dacpac
            // file, as the help text says.
            WriteLiteral(@" target=""_blank"">
                                tell your Gallerel instance
                                <i class=""fas fa-arrow-up-right-from-square""></i>
                            </a> that you have updated it.
                        </span>
                    </div>

                    <div class=""card mb-3"">
                        <div class=""card-header"">
                            <i class=""far fa-gear fa-fw""></i> Settings
                            <div class=""description small text-black-50"">
                                These settings are used to build the command below
                            </div>
                        </div>
                        <div class=""card-body"">
                            <div class=""form-group mb-0"">
                                <label for=""dacpacPath"">Dacpac executable file path</label>
                                <input type=""text"" class=""form-control"" ng-model=""settings.dacpacPath"" />
                                <sm");
            // The encryption checkboxes bind Source and Target flags separately on
            // sqlPackageParams, so the source and target connections can use different encryption
            // choices.
            WriteLiteral(@"all class=""text-black-50"">Full path of the folder which contains Gallerel's 'Gallerel.LogDatabase.dacpac' file. Example: C:\Program Files\Gallerel\&lt;EnvironmentName&gt;\LoggingService</small>
                            </div>

                            <div class=""card card-body mt-3"">
                                <div class=""row"">
                                    <div class=""col"">
                                        <strong><i class=""far fa-file-lock fa-fw""></i> Encryption</strong>
                                        <div class=""form-group my-1"">
                                            <div class=""custom-control custom-checkbox"">
                                                <input class=""custom-control-input"" id=""SourceEncryptConnection"" name=""SourceEncryptConnection""
                                                       type=""checkbox"" ng-model=""sqlPackageParams.SourceEncryptConnection"" />
                                                <label class=""custom-control-labe");
            // Each checkbox's id matches its label's for attribute; that pairing is what makes the
            // label text clickable for the custom checkbox styling.
            WriteLiteral(@"l"" for=""SourceEncryptConnection"">Source Connection</label>
                                            </div>
                                        </div>
                                        <div class=""form-group mb-0"">
                                            <div class=""custom-control custom-checkbox"">
                                                <input class=""custom-control-input"" id=""TargetEncryptConnection"" name=""TargetEncryptConnection""
                                                       type=""checkbox"" ng-model=""sqlPackageParams.TargetEncryptConnection"" />
                                                <label class=""custom-control-label"" for=""TargetEncryptConnection"">Target Connection</label>
                                            </div>
                                        </div>
                                    </div>
                                    <div class=""col"">
                                        <strong><i class=""far fa-handshake fa-fw""></i> Trus");
            // The trust-certificate flags also sit on sqlPackageParams, beside the encryption
            // flags. That object groups the connection switches, while the settings object holds
            // path, login and option values.
            WriteLiteral(@"t Certificate</strong>
                                        <div class=""form-group my-1"">
                                            <div class=""custom-control custom-checkbox"">
                                                <input class=""custom-control-input"" id=""SourceTrustServerCertificate"" name=""SourceTrustServerCertificate""
                                                       type=""checkbox"" ng-model=""sqlPackageParams.SourceTrustServerCertificate"" />
                                                <label class=""custom-control-label"" for=""SourceTrustServerCertificate"">Source Server Certificate</label>
                                            </div>
                                        </div>

                                        <div class=""form-group my-0"">
                                            <div class=""custom-control custom-checkbox"">
                                                <input class=""custom-control-input"" id=""TargetTrustServerCertificate"" name=""TargetTrust");
            // TargetTrustServerCertificate completes the four connection flags; each is a plain
            // boolean model, unset until the user ticks it.
            WriteLiteral(@"ServerCertificate""
                                                       type=""checkbox"" ng-model=""sqlPackageParams.TargetTrustServerCertificate"" />
                                                <label class=""custom-control-label"" for=""TargetTrustServerCertificate"">Target Server Certificate</label>
                                            </div>
                                        </div>
                                    </div>
                                </div>
                            </div>

                            <div class=""card card-body mt-3"">
                                <div class=""custom-control custom-checkbox"">
                                    <input class=""custom-control-input"" id=""UseIntegratedSecurity"" name=""UseIntegratedSecurity""
                                           type=""checkbox"" ng-model=""settings.UseIntegratedSecurity"" />
                                    <label class=""custom-control-label"" for=""UseIntegratedSecurity"">Use Integrated Securi");
            // Ticking UseIntegratedSecurity hides the username and password fields through
            // ng-hide. Values already typed stay in the model, so whether they still reach the
            // command depends on the controller.
            WriteLiteral(@"ty</label>
                                </div>

                                <div class=""form-group"" ng-hide=""settings.UseIntegratedSecurity"">
                                    <label for=""dbUsername"">Username</label>
                                    <input type=""text"" class=""form-control"" ng-model=""settings.Username"" placeholder=""%userName%"" />
                                    <small class=""text-black-50"">Username of database. If left empty, a placeholder of '%userName%' will be used and you must replace it manually in the generated script.</small>
                                </div>
                                <div class=""form-group mb-0"" ng-hide=""settings.UseIntegratedSecurity"">
                                    <label for=""dbPassword"">Password</label>
                                    <input type=""text"" class=""form-control"" ng-model=""settings.Password"" placeholder=""%password%"" />
                                    <small class=""text-black-50"">Password of database. This");
            // The password field is a text input, so its value is shown in clear on screen. Empty
            // username or password fields leave the %userName% and %password% placeholders in the
            // script, to be replaced by hand before it is run.
            WriteLiteral(@" password is not saved in our system. It is only used to generate the script below. If left empty, a placeholder of '%password%' will be used and you must replace it manually in the generated script.</small>
                                </div>
                            </div>

                            <div class=""form-group mt-3 mb-0"">
                                <div class=""custom-control custom-checkbox"">
                                    <input class=""custom-control-input"" id=""IgnoreScriptDatabaseOptions"" name=""IgnoreScriptDatabaseOptions""
                                           type=""checkbox"" ng-model=""settings.IgnoreScriptDatabaseOptions"" />
                                    <label class=""custom-control-label"" for=""IgnoreScriptDatabaseOptions"">Ignore DACPAC Options</label>
                                </div>
                                <div class=""ng-hide alert alert-warning mt-1 mb-0"" ng-show=""settings.IgnoreScriptDatabaseOptions"">
                                  ");
            // The warning box starts with the ng-hide class and appears only while
            // settings.IgnoreScriptDatabaseOptions is ticked. It explains that options such as
            // recovery mode or collation are then left as they are on the target.
            WriteLiteral(@"  <i class=""far fa-triangle-exclamation""></i> When checked, this setting prevents options in the target database from being updated to match the source model.<br />
                                    For example, any changes to recovery mode, collation, etc, will not be applied.
                                </div>
                            </div>
                        </div>
                    </div>


                    <div class=""card mb-3"">
                        <div class=""card-header"">
                            <i class=""far fa-fw fa-square-terminal""></i> Commands
                        </div>
                        <div class=""card-body"">
                            <style>
                                .copy-btn {
                                    display: flex;
                                    flex-direction: row;
                                    align-items: center;
                                    justify-content: center;
                             ");
            // Command text is shown in small, wrapping, scrollable boxes at most 200px tall, so a
            // long command for many archive databases stays within the card.
            WriteLiteral(@"       gap: 4px;
                                }

                                .copy-text {
                                    max-height: 200px;
                                    overflow-y: scroll;
                                    word-break: break-all;
                                    padding: 0.5rem;
                                    font-size: 60%;
                                    font-weight: 400;
                                    background-color: #373534; /* same bgcolor as bg-dark */
                                    color: #dad9d3; /* same color as text-secondary */
                                }
                            </style>
                            <div class=""row"">
                                <div class=""col-lg-6"">
                                    <strong class=""d-block text-center"">Active Database</strong>
                                    <div ng-show=""activeLogDatabaseCommandHtml == ''"">
                                        <div");
            // An empty activeLogDatabaseCommandHtml means there is no active-database command to
            // run, and the "does not require updates" box shows instead. The two ng-show tests are
            // complements, so for any string value exactly one of the two panels is visible. The
            // version suffix appears only when installedVersion(activeLogDatabase) is truthy.
            WriteLiteral(@" class=""alert alert-success mb-0"">
                                            <i class=""far fa-circle-info""></i>
                                            Active database does not require updates<span ng-show=""installedVersion(activeLogDatabase)""> (version {{installedVersion(activeLogDatabase)}})</span>.
                                        </div>
                                    </div>
                                    <div ng-show=""activeLogDatabaseCommandHtml != ''"">
                                        <div class=""btn-group"">
                                            <div class=""btn btn-secondary copy-btn"" ng-click=""copyActiveCommand()"">
                                                <i class=""far fa-clipboard""></i> Copy
                                            </div>
                                            <div class=""copy-text"">
                                                <samp ng-bind-html=""activeLogDatabaseCommandHtml""></samp>
                                   ");
            // copyActiveCommand() does the copying; the box beside it only displays the HTML form
            // of the command through ng-bind-html. The heading counts the archive databases that
            // need an update against all of them; with 3 of 10 behind, it reads "3 of 10 to
            // update".
            WriteLiteral(@"         </div>
                                        </div>
                                    </div>
                                </div>
                                <div class=""col-lg-6"">
                                    <strong class=""d-block text-center mt-3 mt-lg-0"">Archive Databases ({{archivedLogDatabasesToUpdate.length}} of {{archivedLogDatabases.length}} to update)</strong>
                                    <div ng-show=""archivedLogDatabasesCommandHtml == ''"">
                                        <div class=""alert alert-success mb-0"">
                                            <i class=""far fa-circle-info""></i>
                                            <span ng-show=""!archivedLogDatabases.length"">No archive databases found.</span>
                                            <span ng-show=""archivedLogDatabases.length"">None of the archive databases requires an update<span ng-show=""dacPacVersion"">: none is older than the dacpac on disk (version {{dacPacVersion}})</span>.</");
            // With no archive command, the message depends on archivedLogDatabases.length. Zero
            // gives "No archive databases found"; otherwise "none requires an update", with the
            // dacpac version added when dacPacVersion is set.
            WriteLiteral(@"span>
                                        </div>
                                    </div>
                                    <div ng-show=""archivedLogDatabasesCommandHtml != ''"">
                                        <div class=""btn-group"">
                                            <div class=""btn btn-secondary text-nowrap copy-btn"" ng-click=""copyArchivedCommand()"">
                                                <i class=""far fa-clipboard""></i> Copy
                                            </div>
                                            <div class=""copy-text"">
                                                <samp ng-bind-html=""archivedLogDatabasesCommandHtml""></samp>
                                            </div>
                                        </div>
                                    </div>
                                </div>
                            </div>
                        </div>
                    </div>

                    <div class=""alert ");
            // The commands must run from a command prompt under the logging service's own account,
            // which is read from LoggingService.Information.Properties.ServiceAccount.
            // canClickNextStep(3) gates moving on.
            WriteLiteral(@"alert-info mt-3"">
                        <i class=""far fa-circle-info""></i>
                        Execute the commands above using a <strong>command prompt</strong> using (run as) the <strong>same account</strong> as the <strong>Gallerel Logging Service</strong> <strong class=""text-nowrap"">({{LoggingService.Information.Properties.ServiceAccount}})</strong>
                    </div>
                </div>
                <div class=""card-footer"">
                    <button class=""btn btn-success btn-block"" style=""line-height:1;""
                            ng-disabled=""!canClickNextStep(3);"" ng-click=""clickNextStep(3);"">
                        Next
                        <span style=""margin-top:0; display:block; font-size:12px;""><i class='fas fa-chevron-down'></i></span>
                    </button>
                </div>
            </div>
        </div>

        <div class=""card mt-2 manage-log-database-step"" id=""collapseParent_Step4"">
            <div class=""card-header"" role=""tab"" i");
            // Step 4 reverses step 2: it clears read-only on every archive database in one action,
            // with no per-database choice on this page.
            WriteLiteral(@"d=""headingOne"">
                <div class=""collapsed clickable""
                     href=""#collapse_Step4"" data-toggle=""collapse"" data-parent=""#collapseParent_Step4"">
                    <i class=""fal fa-fw fa-forward-step""></i> Step 4
                    <div class=""accordion-icon"">
                        <i class=""accordion-close fas fa-fw fa-chevron-right""></i>
                        <i class=""accordion-open fas fa-fw fa-chevron-down""></i>
                    </div>
                    <div class=""description small text-black-50"">
                        Set archive databases back from read-only mode
                    </div>
                </div>
            </div>
            <div id=""collapse_Step4"" class=""collapse"" role=""tabpanel"">
                <div class=""card-body"">
                    <p>After updating all the databases, you can disable the read-only mode. Be sure to update all databases before doing this.</p>
                    <div class=""alert alert-warning"">
          ");
            // setReadOnlyOff() reports through readOnlyResult2, separate from step 2's
            // readOnlyResult. Step 2's outcome stays on screen, and each button's loading flag
            // only blocks its own button.
            WriteLiteral(@"              <i class=""far fa-circle-info""></i>
                        This unsets read-only on all archive databases. If you need some to remain in read-only mode,
                        skip this step and unset the ones you need manually on the previous page.
                    </div>
                    <button class=""btn btn-primary""
                            title=""Unmark all archive databases as read-only""
                            ng-click=""setReadOnlyOff()"" ng-disabled=""readOnlyResult2.loading"">
                        <i class=""fas fa-database""></i>
                        Unset Read Only
                    </button>
                    <div ng-cloak class=""alert alert-success mt-2 mb-0"" ng-show=""readOnlyResult2.success"">
                        <i class=""fas fa-circle-check mt-2 mb-0""></i> The archive databases were unset from read-only successfully.
                    </div>
                    <div ng-cloak class=""alert alert-danger mt-2 mb-0"" ng-show=""readOnlyResult2.error""");
            // As in step 2, success and error are separate fields. Next for this step is gated by
            // canClickNextStep(4); step 5 has no Next button, so 4 is the highest step number
            // passed.
            WriteLiteral(@">
                        <i class=""fas fa-circle-exclamation""></i> The archive databases could not be unset from read-only.<br />
                        Error: {{readOnlyResult2.error}}
                    </div>
                </div>
                <div class=""card-footer"">
                    <button class=""btn btn-success btn-block"" style=""line-height:1;""
                            ng-disabled=""!canClickNextStep(4);"" ng-click=""clickNextStep(4);"">
                        Next
                        <span style=""margin-top:0; display:block; font-size:12px;""><i class='fas fa-chevron-down'></i></span>
                    </button>
                </div>
            </div>
        </div>

        <div class=""card mt-2 mb-3 manage-log-database-step"" id=""collapseParent_Step5"">
            <div class=""card-header"" role=""tab"" id=""headingOne"">
                <div class=""collapsed clickable""
                     href=""#collapse_Step5"" data-toggle=""collapse"" data-parent=""#collapseParent_Step5""");
            // The final step restarts the services stopped in step 1; its status lines read the
            // same scope objects, so a change made in either step shows in both.
            WriteLiteral(@">
                    <i class=""fal fa-fw fa-forward-step""></i> Step 5
                    <div class=""accordion-icon"">
                        <i class=""accordion-close fas fa-fw fa-chevron-right""></i>
                        <i class=""accordion-open fas fa-fw fa-chevron-down""></i>
                    </div>
                    <div class=""description small text-black-50"">
                        Restart services
                    </div>
                </div>
            </div>
            <div id=""collapse_Step5"" class=""collapse"" role=""tabpanel"">
                <div class=""card-body"">
                    <p>Lastly, you can restart the services.</p>
                    <button ng-disabled=""startButtonDisabled()""
                            title=""Start the Logging and Monitoring Service""
                            class=""btn btn-success text-nowrap mr-2""
                            ng-click=""startServices();"">
                        <i class=""far fa-fw fa-circle-play""></i> Start
     ");
            // startButtonDisabled() gates Start independently of the stop button.
            // startServiceError is shown only while truthy, and this closing literal also ends the
            // root controller div opened near the top.
            WriteLiteral(@"               </button>
                    <div class=""align-middle d-inline-block"">
                        <div class=""d-inline-block"">
                            {{LoggingService.Artifact.Name}} - <span ng-bind-html=""getServiceStatus(LoggingService.ServiceStatus)""></span>
                        </div><br />
                        <div class=""d-inline-block"">
                            {{MonitoringService.Artifact.Name}} - <span ng-bind-html=""getServiceStatus(MonitoringService.ServiceStatus)""></span>
                        </div>
                    </div><br />
                    <div class=""alert alert-danger mt-2 mb-0"" ng-show=""startServiceError"">
                        <i class=""fas fa-circle-exclamation""></i> The services could not be started<br />
                        Error: {{startServiceError}}
                    </div>
                </div>
            </div>
        </div>
    </div>
</div>");
        }
        #pragma warning restore 1998
        /// <summary>
        /// Like every RazorInject property below, this one is filled by the view activator when the
        /// page is activated, before ExecuteAsync runs; the private setter keeps page code from
        /// replacing it.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInject]
        public Gallerel.Libraries.Authorization.Policies.ScopedSettings _scopedSettings { get; private set; }
        /// <summary>
        /// The model expression provider is injected here with the same lifetime as the page
        /// instance.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInject]
        public global::Microsoft.AspNetCore.Mvc.ViewFeatures.IModelExpressionProvider ModelExpressionProvider { get; private set; }
        /// <summary>
        /// Url is the helper that builds the system-parameter link; it has to be set before
        /// rendering reaches that anchor.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInject]
        public global::Microsoft.AspNetCore.Mvc.IUrlHelper Url { get; private set; }
        /// <summary>
        /// The view component helper is available to the page through the same injection step.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInject]
        public global::Microsoft.AspNetCore.Mvc.IViewComponentHelper Component { get; private set; }
        /// <summary>
        /// The JSON helper is injected alongside the others and typed to the page rather than to
        /// any model.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInject]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IJsonHelper Json { get; private set; }
        /// <summary>
        /// The HTML helper is typed to string to match the page's declared model type.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInject]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IHtmlHelper<string> Html { get; private set; }
    }
}
#pragma warning restore 1591
