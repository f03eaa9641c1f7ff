/*
 * Answers one POS call: the raw body is parsed into a TransactionRequest, the licence is checked,
 * and the repository runs the request. A parse that throws InvalidOperationException or gives null
 * ends in 400. Unless another exception escapes, the reply is then XML built from a
 * TransactionResponse, either the repository's or one mapped from the request with a code set here
 * for an unlicensed bridge or an OracleException.
 */
using System;
using System.Threading.Tasks;
using AutoMapper;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Oracle.Bridge.Data;
using Oracle.Bridge.Model;
using Oracle.Bridge.Util;

namespace Oracle.Bridge.Controllers
{
    /// <summary>
    /// The POS endpoint: an XML TransactionRequest in the body, an XML TransactionResponse back.
    /// </summary>
    public class HomeController : Controller
    {
        private const string XmlContentType = "application/xml";

        private readonly IOracleRepository _repository;
        private readonly ILicenseService _licenseService;
        private readonly IMapper _mapper;
        private readonly ILogger<HomeController> _log;
        /// <summary>
        /// Made with each controller instance, which ASP.NET Core creates per request.
        /// </summary>
        private readonly MsgParser _parser = new MsgParser();

        public HomeController(IOracleRepository repository, ILicenseService licenseService, IMapper mapper, ILogger<HomeController> log)
        {
            _repository = repository;
            _licenseService = licenseService;
            _mapper = mapper;
            _log = log;
        }

        public async Task<IActionResult> Index()
        {
            TransactionRequest request;
            try
            {
                request = _parser.StringToTransactionRequest(await Request.GetRawBodyStringAsync());
            }
            catch (InvalidOperationException ex)
            {
                _log.LogWarning("Unreadable POS request: {Error}", ex.Message);
                return BadRequest();
            }

            if (request == null)
                return BadRequest();

            // The licence is checked before anything else; an unlicensed bridge answers at once.
            if (!_licenseService.IsCurrentlyLicensed(HttpContext.RequestAborted, out var licStatus))
            {
                _log.LogWarning("Unlicensed: {Status}", licStatus);
                // The mapped response keeps the request's fields; only code and text are set
                // below.
                var unlicensed = _mapper.Map<TransactionResponse>(request);
                unlicensed.RespCode = HandlerResponseCodes.UNLICENSED;
                unlicensed.RespText = "UNLICENSED";
                return Content(_parser.TransactionResponseToString(unlicensed), XmlContentType);
            }

            TransactionResponse response;
            try
            {
                // RequestAborted cancels the work when the POS drops the connection.
                response = await _repository.ProcessOracleRequestAsync(request, HttpContext.RequestAborted);
            }
            catch (OracleException ex)
            {
                // A request the repository could not run still gets an XML answer carrying the
                // exception's code and text.
                response = _mapper.Map<TransactionResponse>(request);
                response.RespCode = ex.Code;
                response.RespText = ex.Text;
            }

            return Content(_parser.TransactionResponseToString(response), XmlContentType);
        }

        public IActionResult Error()
        {
            // A problem-details result, status 500 by default.
            return Problem();
        }
    }
}
